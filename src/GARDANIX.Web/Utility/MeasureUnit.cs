/*
 * Four unit settings held as integers: conveyor speed, distance, temperature and weight.
 */
namespace GARDANIX.Web.Utility
{
    public class MeasureUnit
    {
        public int ConveyorSpeed { get; set; }
        public int Distance { get; set; }
        public int Temperature { get; set; }
        public int Weight { get; set; }
    }
}
