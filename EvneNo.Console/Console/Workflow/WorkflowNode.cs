/*
 * Carries a workflow element's id and name over the data contract; only Name is set through
 * ChangeProperty, while Id is a plain auto-property.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Workflow
{
    /// <summary>A named element of the workflow (a classification), known by its id.</summary>
    [DataContract(Namespace = "http://www.evneno.com/Services")]
    public class WorkflowNode : NotifyPropertyChanged
    {
        private string name;

        public WorkflowNode()
        {
        }

        public WorkflowNode(Guid id, string name)
        {
            Id = id;
            // Writing the field rather than Name keeps the initial value out of ChangeProperty.
            this.name = name;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { ChangeProperty(ref name, value); }
        }
    }
}
