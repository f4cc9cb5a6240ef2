/*
 * Helpers for the unit enums. One pair of methods maps a unit to its length in milliseconds; the
 * others read Description attributes to give display text and value–text lists for any enum.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.ComponentModel;

namespace DSMon
{
    public class EnumHelper
    {
        /// <summary>
        /// Returns the unit's length in milliseconds, for the caller to multiply by a count; a
        /// value outside the three cases returns 1. For example, Minutes gives 60,000.
        /// </summary>
        public static long GetPeriodInMilliseconds(RefreshPeriodUnit unit)
        {
            long period = 1;
            switch (unit)
            {
                case RefreshPeriodUnit.Seconds:
                    period = 1000;
                    break;
                case RefreshPeriodUnit.Minutes:
                    period = 1000 * 60;
                    break;
                case RefreshPeriodUnit.Hours:
                    period = 1000 * 60 * 60;
                    break;
                default:
                    break;
            }
            return period;
        }

        /// <summary>
        /// Works the same way for PeriodUnit. Weeks is 604,800,000, still inside int range, so the
        /// int products do not overflow before widening to long.
        /// </summary>
        public static long GetPeriodInMilliseconds(PeriodUnit unit)
        {
            long period = 1;
            switch (unit)
            {
                case PeriodUnit.Minutes:
                    period = 1000 * 60;
                    break;
                case PeriodUnit.Hours:
                    period = 1000 * 60 * 60;
                    break;
                case PeriodUnit.Days:
                    period = 1000 * 60 * 60 * 24;
                    break;
                case PeriodUnit.Weeks:
                    period = 1000 * 60 * 60 * 24 * 7;
                    break;
                default:
                    break;
            }
            return period;
        }

        /// <summary>
        /// Returns the first Description text, or the member name if there is none. The value must
        /// be a single defined member, because otherwise no field has the name that ToString
        /// returns.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string description = value.ToString();
            FieldInfo fieldInfo = value.GetType().GetField(description);
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                description = attributes[0].Description;    
            }
            return description;
        }

        /// <summary>
        /// Pairs each member with its description in Enum.GetValues order; for example,
        /// ThresholdUnit gives (Percentage, %), (MB, MB), (GB, GB). A non-enum type makes GetValues
        /// throw.
        /// </summary>
        public static IList ToList(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            ArrayList list = new ArrayList();
            Array enumValues = Enum.GetValues(type);

            foreach (Enum value in enumValues)
            {
                list.Add(new KeyValuePair<Enum, string>(value, GetDescription(value)));
            }
            return list;
        }
    }
}
