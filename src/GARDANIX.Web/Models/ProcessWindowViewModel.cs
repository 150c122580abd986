namespace GARDANIX.Web.Models
{
    /// <summary>A process-window row of the process-window search; the search reads its public properties by reflection and names none.</summary>
    public class ProcessWindowViewModel
    {
    }
}
