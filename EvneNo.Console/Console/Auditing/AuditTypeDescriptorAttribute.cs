/*
 * Marks an enum field as an audit type, with an optional format string; otherwise Format stays
 * null.
 */
using System;

namespace EvneNo.Console.Auditing {
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class AuditTypeDescriptorAttribute : Attribute {
    public AuditTypeDescriptorAttribute() {
    }

    public AuditTypeDescriptorAttribute(string format) {
      Format = format;
    }

    public string Format { get; private set; }
  }
}
