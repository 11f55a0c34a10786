namespace Data
{
    public partial class Constructions : MainObject
    {
    }
}
