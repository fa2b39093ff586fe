// Stand-in for the AOT callback marker attribute (AOT): marks managed methods handed to native code.
using System;

namespace AOT {
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute {
        public Type type;

        public MonoPInvokeCallbackAttribute(Type t) {
            type = t;
        }
    }
}
