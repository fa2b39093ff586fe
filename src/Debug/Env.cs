using System;
using System.Reflection;

namespace PMod.Debug {
    /// <summary>
    /// Holds a values object whose public fields can be read and set by name (any case).
    /// </summary>
    public class Env<T> where T : new() {
        public T values = new T();

        public Type GetFieldType(string name) {
            return FindField(name).FieldType;
        }

        public void SetField(string name, object value) {
            FindField(name).SetValue(values, value);
        }

        private FieldInfo FindField(string name) {
            FieldInfo field = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (field == null) {
                throw new ArgumentException($"no value named '{name}'");
            }
            return field;
        }
    }
}
