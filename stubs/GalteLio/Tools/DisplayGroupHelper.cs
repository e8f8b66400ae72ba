// Stand-in for the missing GalteLio library: only the members this program calls.
using System;
using System.Collections.Generic;
using GalteLio.Parameter;

namespace GalteLio.Tools
{
    /// <summary>
    /// Finds the display groups (axes) a list of analyzer parameters needs.
    /// </summary>
    public static class DisplayGroupHelper<TParameter, TGroup>
        where TParameter : struct, Enum
        where TGroup : struct, Enum
    {
        /// <summary>
        /// Each group once, in the order its first parameter appears in the list. A parameter takes its group from
        /// the table; a parameter missing there takes the group named like the quantity of its
        /// <see cref="ParameterDescription"/>, and is left out if there is no such group. A null list gives no group.
        /// </summary>
        public static List<TGroup> GetDisplayGroups(List<TParameter> parameters, Dictionary<TParameter, TGroup> groupOfParameter)
        {
            var groups = new List<TGroup>();
            if (parameters == null)
            {
                return groups;
            }

            foreach (TParameter parameter in parameters)
            {
                TGroup group;
                if (groupOfParameter == null || !groupOfParameter.TryGetValue(parameter, out group))
                {
                    string quantity = parameter.GetDescription().Quantity;
                    if (string.IsNullOrEmpty(quantity) || !Enum.TryParse(quantity, false, out group) || !Enum.IsDefined(typeof(TGroup), group))
                    {
                        continue;
                    }
                }

                if (!groups.Contains(group))
                {
                    groups.Add(group);
                }
            }
            return groups;
        }
    }
}
