/*
 * The kind of answer a form field takes; the wizard picks the keystroke filter of a text box from
 * it.
 */
namespace Intel.PVT.Forms
{
    public enum FormFieldType
    {
        /// <summary>Free ASCII text, or one of the allowed values.</summary>
        Text,
        /// <summary>A whole number without sign (UlongFormField).</summary>
        Integer,
        /// <summary>A number with a fixed count of decimal places (DecimalFormField).</summary>
        Decimal,
        /// <summary>The path of a file the user attaches (FileAttachmentFormField).</summary>
        FileAttachment
    }
}
