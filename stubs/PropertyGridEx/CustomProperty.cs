// Stand-in for PropertyGridEx's CustomProperty and its collection (see PropertyGridEx.cs), and
// the type descriptor that shows the collection's items as a grid's properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PropertyGridEx
{
    public class CustomProperty
    {
        public CustomProperty(string name, object value, bool readOnly, string category, string description, bool visible)
        {
            Name = name;
            Value = value;
            IsReadOnly = readOnly;
            Category = category;
            Description = description;
            Visible = visible;
        }

        public string Name { get; private set; }

        public object Value { get; set; }

        public bool IsReadOnly { get; private set; }

        public string Category { get; private set; }

        public string Description { get; private set; }

        public bool Visible { get; private set; }
    }

    public class CustomPropertyCollection : List<CustomProperty>
    {
    }

    internal class CustomPropertyView : CustomTypeDescriptor
    {
        private readonly CustomPropertyCollection _items;

        public CustomPropertyView(CustomPropertyCollection items)
        {
            _items = items;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(_items.Select(p => (PropertyDescriptor)new Descriptor(p)).ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        private class Descriptor : PropertyDescriptor
        {
            private readonly CustomProperty _property;

            public Descriptor(CustomProperty property)
                : base(property.Name, new Attribute[]
                {
                    new CategoryAttribute(property.Category),
                    new DescriptionAttribute(property.Description),
                    new BrowsableAttribute(property.Visible),
                    new ReadOnlyAttribute(property.IsReadOnly)
                })
            {
                _property = property;
            }

            public override Type ComponentType
            {
                get { return typeof(CustomPropertyView); }
            }

            public override bool IsReadOnly
            {
                get { return _property.IsReadOnly; }
            }

            public override Type PropertyType
            {
                get { return _property.Value == null ? typeof(string) : _property.Value.GetType(); }
            }

            public override object GetValue(object component)
            {
                return _property.Value;
            }

            public override void SetValue(object component, object value)
            {
                _property.Value = value;
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
