/*
 * Tags a field with one WorkflowFilterType, which reflection can read back from Type.
 */
namespace EvneNo.Console.Workflow
{
  [System.AttributeUsage(System.AttributeTargets.Field)]
  public sealed class WorkflowFilterDescriptorAttribute : System.Attribute
  {
    public WorkflowFilterDescriptorAttribute(WorkflowFilterType type)
    {
      Type = type;
    }
    /// <summary>
    /// Only the constructor sets this value.
    /// </summary>
    public WorkflowFilterType Type { get; private set; }
  }
}
