namespace Data
{
    public partial class Schedules : MainObject
    {
    }
}
