/*
 * Defines the movement types as six fixed static instances, each holding only a string identifier.
 * The private constructor means these six fields are the only instances of the type, so a movement
 * type is picked by field and read back through Identifier.
 */
namespace time.track.logic
{
    // The types of the clock movements.
    public sealed class MovimentTypes
    {
        public static readonly MovimentTypes ScheduleIN = new MovimentTypes("47dbbf47-5a16-4c7b-85eb-f85f88e83cce");
        public static readonly MovimentTypes ScheduleOUT = new MovimentTypes("15fdeb65-f005-4af2-bce3-b65007b2044a");
        public static readonly MovimentTypes BreakOUT = new MovimentTypes("0570cc01-35b1-4060-a64b-dc047fcb5276");
        public static readonly MovimentTypes BreakIN = new MovimentTypes("e1129b5a-e175-4e50-8a4c-01a4f89d5a53");
        public static readonly MovimentTypes WorkIN = new MovimentTypes("efbee471-0088-4938-b963-2d3ef7b63a55");
        public static readonly MovimentTypes WorkOUT = new MovimentTypes("537680e4-965b-4464-a75d-9571fca36bb5");

        private MovimentTypes(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }
    }
}
