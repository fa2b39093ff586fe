// Stand-in for the Unity engine's Object (UnityEngine): destroyed objects compare equal to null, finding and cloning live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class Object {
        private string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        // Removes at once (not at the end of the frame): the object compares equal to null afterwards.
        public static void Destroy(Object obj) {
            if (!Alive(obj)) return;
            // A Transform only gets its destroyed flag here, so it compares equal to null while
            // its GameObject stays; Unity refuses to destroy a Transform and logs an error.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c && !(c is Transform)) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of the hierarchy, whereas Unity acts only on root objects and only
            // warns for a child.
            if (Alive(go)) go.transform.Root().gameObject.sceneName = SceneManager.DontDestroyName;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();

        private static IEnumerable<Object> FindAll(Type type) {
            foreach (GameObject go in GameObject.all.ToArray()) {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        public static T Instantiate<T>(T original) where T : Object {
            if (original is GameObject go) return (T)(Object)go.Clone(null);
            if (original is Component c) {
                GameObject copy = c.gameObject.Clone(null);
                return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
            }
            return (T)((Object)original).MemberwiseClone();
        }
    }
}
