/*
 * Unit choices for conveyor speed, distance, temperature, time and weight. Each enum starts at 0.
 */
namespace GARDANIX.Web.Models.Taltatia
{
    public enum ConveyorSpeedUnits
    {
        SPEED_INCHES_PER_MINUTE = 0,
        SPEED_FEET_PER_MINUTE = 1,
        SPEED_CM_PER_MINUTE = 2,
        SPEED_METERS_PER_MINUTE = 3,
        SPEED_MM_PER_MINUTE = 4
    }

    public enum DistanceUnits
    {
        DISTANCE_INCHES = 0,
        DISTANCE_CM = 1,
        DISTANCE_MM = 2
    }

    public enum TemperatureUnits
    {
        TEMPERATURE_CELSIUS = 0,
        TEMPERATURE_FAHRENHEIT = 1
    }

    public enum TimeUnits
    {
        TIME_SECONDS = 0,
        TIME_MINUTES = 1,
        TIME_HOURS = 2
    }

    public enum WeightUnits
    {
        WEIGHT_GRAMS = 0,
        WEIGHT_OUNCES = 1
    }
}
