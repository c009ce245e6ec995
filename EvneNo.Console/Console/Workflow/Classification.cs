namespace EvneNo.Console.Workflow
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a <see cref="Classification"/>.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services")]
    public class Classification : WorkflowNode
    {
        /// <summary>
        /// The <see cref="Classification"/> that is associated with a file that has not been classified.
        /// </summary>
        public static readonly Classification NoneClassification = new Classification(new Guid("00000000-0000-0000-0000-000000000001"), "<None>");

        /// <summary>
        /// The invalid name character. This character can not be used in Classification names.
        /// </summary>
        public static readonly string InvalidNameCharacter = "|";

        /// <summary>
        /// Initializes a new instance of the <see cref="Classification"/> class.
        /// </summary>
        public Classification()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Classification"/> class.
        /// </summary>
        /// <param name="id">
        /// The <see cref="Classification"/> identifier.
        /// </param>
        /// <param name="name">
        /// The <see cref="Classification"/> name.
        /// </param>
        public Classification(Guid id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="Classification"/> priority.
        /// </summary>
        [DataMember]
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Classification"/> color value.
        /// </summary>
        /// <remarks>
        /// This color is used to set the file icon when a file has been classified.
        /// </remarks>
        [DataMember]
        public int ColorValue { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Classification"/> icon.
        /// </summary>
        /// <remarks>
        /// This icon is used to set the console icon. This icon's colors are used when stamping a file
        /// that has been classified.
        /// </remarks>
        [DataMember]
        public byte[] Icon { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Classification"/> icon display.
        /// </summary>
        /// <remarks>
        /// This icon is used as an overlay to the colors. This icon is white with transluscent portions
        /// so that the colors can be seen in the background.
        /// </remarks>
        [DataMember]
        public byte[] IconDisplay { get; set; }

        /// <summary>
        /// Gets or sets the type of the <see cref="Classification"/> overlay shape.
        /// </summary>
        /// <remarks>
        /// The overlay shape can used when stamping a file that has been classified.
        /// </remarks>
        [DataMember]
        public OverlayShapeType OverlayShape { get; set; }
    }
}
