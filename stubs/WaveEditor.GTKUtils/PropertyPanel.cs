// Small working replacement for the editor's GTK widgets (WaveEditor.GTKUtils.Widgets): a panel
// that lists the public read-write properties of an object, each with an editor that writes the
// edit to the object at once.
using System;
using System.ComponentModel;
using System.Reflection;
using Gtk;
using WaveEditor.Core.ViewModels;
using EngineColor = WaveEngine.Common.Graphics.Color;

namespace WaveEditor.GTKUtils.Widgets
{
    public class PropertyPanel : VBox
    {
        private SimpleObjectVM currentInstance;

        public PropertyPanel() : base(false, 4) { }

        public SimpleObjectVM CurrentInstance
        {
            get { return this.currentInstance; }
            set
            {
                this.currentInstance = value;
                foreach (Widget row in this.Children)
                    row.Destroy();

                object instance = value?.Instance;
                if (instance == null) return;
                foreach (PropertyInfo property in instance.GetType().GetProperties())
                {
                    if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0) continue;
                    var row = new HBox(false, 6);
                    row.PackStart(new Label(property.Name) { WidthRequest = 130, Xalign = 0 }, false, false, 0);
                    row.PackStart(CreateEditor(instance, property), true, true, 0);
                    this.PackStart(row, false, false, 0);
                }

                this.ShowAll();
            }
        }

        private static Widget CreateEditor(object instance, PropertyInfo property)
        {
            object value = property.GetValue(instance);
            if (property.PropertyType == typeof(bool))
            {
                var check = new CheckButton { Active = (bool)value };
                check.Toggled += (s, e) => property.SetValue(instance, check.Active);
                return check;
            }

            if (property.PropertyType == typeof(EngineColor))
            {
                var color = (EngineColor)value;
                var button = new ColorButton(new Gdk.Color(color.R, color.G, color.B));
                button.ColorSet += (s, e) => property.SetValue(instance, new EngineColor(
                    button.Color.Red / 65535f, button.Color.Green / 65535f, button.Color.Blue / 65535f, color.A / 255f));
                return button;
            }

            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
            var entry = new Entry(converter.ConvertToInvariantString(value) ?? string.Empty);
            entry.Changed += (s, e) =>
            {
                // Text that the type cannot take, such as "1x" for a number, leaves the value as it was.
                try { property.SetValue(instance, converter.ConvertFromInvariantString(entry.Text)); }
                catch (Exception) { }
            };
            return entry;
        }
    }
}
