namespace Data
{
    public partial class Devices : MainObject
    {
    }
}
