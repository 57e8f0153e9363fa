using System;

namespace TalvaBex.Models.UIModels
{
    /// <summary>
    /// Enum model for separately binding in UI Components
    /// </summary>
    /// <typeparam name="T">Enum Type</typeparam>
    public abstract class AEnumModel<T> where T : Enum
    {
        /// <summary>
        /// Represent enum value name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Represent enum value
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Enum name setter
        /// </summary>
        public abstract void SetName(T value);

        /// <summary>
        /// SetName is virtual and runs inside the base constructor, before any derived constructor
        /// body, so overrides may only use the passed value.
        /// </summary>
        public AEnumModel(T value)
        {
            Value = value;
            SetName(value);
        }
    }
}
