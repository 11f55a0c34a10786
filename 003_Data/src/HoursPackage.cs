namespace Data
{
    public partial class HoursPackage : MainObject
    {
    }
}
