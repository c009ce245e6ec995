/*
 * A Classification that also carries an AttachmentAction, which is serialized as a data member.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Workflow
{
    [DataContract (Namespace = "http://www.evneno.com/Services")]
    public class ClassificationAttachmentActionItem : Classification
    {
        private AttachmentAction attachmentAction;

        public ClassificationAttachmentActionItem()
        {
        }

        /// <summary>
        /// The constructor writes the field directly, bypassing ChangeProperty, while the setter
        /// routes every later change through it.
        /// </summary>
        public ClassificationAttachmentActionItem (Guid id, string name, AttachmentAction attachmentAction) : base (id, name)
        {
            this.attachmentAction = attachmentAction;
        }

        [DataMember]
        public AttachmentAction AttachmentAction
        {
            get { return attachmentAction; }
            set { this.ChangeProperty(ref attachmentAction, value); }
        }
    }
}
