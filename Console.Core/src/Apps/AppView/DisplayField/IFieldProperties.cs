using Console.Model;

namespace Console.Core.Apps.AppView.DisplayField
{
    /// <summary>
    /// A property panel of one kind of screen field; CntrlScreenView shows the panel that fits the
    /// selected field.
    /// </summary>
    internal interface IFieldProperties
    {
        bool Visible { get; set; }
        System.Drawing.Point Location { get; set; }

        void SetIncomingFieldProps(FieldInfo field);

        /// <summary>
        /// False when the panel holds values the field cannot take.
        /// </summary>
        bool CommitFieldProps(ref FieldInfo field);
    }
}
