namespace Data
{
    public partial class Vacations : MainObject
    {
    }
}
