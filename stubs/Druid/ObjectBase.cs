// Stand-in for the Druid library (not served by the registry): the base of the backup manager's
// model items, which tracks changed properties and raises PropertyChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Druid.Core
{
    public abstract class ObjectBase : INotifyPropertyChanged
    {
        private readonly HashSet<string> _changed = new HashSet<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field, raises PropertyChanged and returns whether the value changed.
        /// </summary>
        protected bool Set<T>(Expression<Func<T>> property, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            string name = ((MemberExpression)property.Body).Member.Name;
            _changed.Add(name);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }

        /// <summary>
        /// Clears the changed state of every property.
        /// </summary>
        public void CleanAll()
        {
            _changed.Clear();
        }
    }
}

namespace Druid.Core.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value's [Description], or its name where it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field == null ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }
    }
}
