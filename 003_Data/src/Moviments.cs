namespace Data
{
    public partial class Moviments : MainObject
    {
    }
}
