/*
 * One question of a form. The answer is kept as text: an empty string means unanswered, and
 * SetValue refuses a value the field does not allow, keeping the previous answer.
 */
using System.Collections.Generic;

namespace Intel.PVT.Forms
{
    public interface IFormField
    {
        /// <summary>
        /// The question text.
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Help text shown as the answer box tooltip, such as the allowed range.
        /// </summary>
        string Description { get; }

        FormFieldType FieldType { get; }

        /// <summary>
        /// Longest answer allowed, in characters; 0 means no limit.
        /// </summary>
        int MaxLength { get; }

        /// <summary>
        /// The only answers allowed, in display order; empty when any answer of the field's type
        /// is allowed.
        /// </summary>
        List<string> AllowedValues { get; }

        /// <summary>
        /// The answer a field takes when a dependency disables it.
        /// </summary>
        string DefaultValue { get; }

        /// <summary>
        /// The fields that this field's answer can disable.
        /// </summary>
        List<FormDependency> Dependents { get; }

        /// <summary>
        /// Returns the current answer, or an empty string when unanswered.
        /// </summary>
        string GetValue();

        /// <summary>
        /// Stores the answer and returns true; an empty value clears the answer. Returns false,
        /// keeping the previous answer, for a value the field does not allow: longer than
        /// MaxLength, not one of the AllowedValues, not of the field's type or out of its range.
        /// </summary>
        bool SetValue(string value);
    }
}
