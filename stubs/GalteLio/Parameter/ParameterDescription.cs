// Stand-in for the missing GalteLio library: only the members this program calls.
using System;
using System.Reflection;

namespace GalteLio.Parameter
{
    /// <summary>
    /// Display name, unit and physical quantity of an analyzer parameter. Put on the members of the parameter enums
    /// and read back with <see cref="ParameterDescriptionExtensions.GetDescription"/>. The quantity names the display
    /// group the parameter is drawn in ("Time", "Frequency", "Number", "Count", "Voltage", "VoltagePerTime",
    /// "VoltageMultipleTime", "Dimensionless").
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ParameterDescription : Attribute
    {
        public ParameterDescription(string name, string unit, string quantity)
        {
            Name = name;
            Unit = unit;
            Quantity = quantity;
        }

        public string Name { get; }

        public string Unit { get; }

        public string Quantity { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Unit) ? Name : Name + " [" + Unit + "]";
        }
    }

    public static class ParameterDescriptionExtensions
    {
        /// <summary>
        /// The description on the enum member of this value. Several names may share a value (aliases); the first
        /// of them that carries a description is used. A value without one gets its name, no unit and no quantity.
        /// </summary>
        public static ParameterDescription GetDescription(this Enum parameter)
        {
            Type type = parameter.GetType();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!Equals(field.GetValue(null), parameter))
                {
                    continue;
                }
                var description = field.GetCustomAttribute<ParameterDescription>();
                if (description != null)
                {
                    return description;
                }
            }
            return new ParameterDescription(parameter.ToString(), string.Empty, string.Empty);
        }
    }
}
