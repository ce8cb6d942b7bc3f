// Stand-in for the loader's registration attributes: [CustomEntity], [CustomEvent], [CustomBackdrop].
using System;

namespace Celeste.Mod.Entities {
    /// <summary>Map IDs for an entity; "ID = Method" names a static generator method.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEntityAttribute : Attribute {
        public string[] IDs;
        public CustomEntityAttribute(params string[] ids) => IDs = ids;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEventAttribute : Attribute {
        public string[] IDs;
        public CustomEventAttribute(params string[] ids) => IDs = ids;
    }
}

namespace Celeste.Mod.Backdrops {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomBackdropAttribute : Attribute {
        public string[] IDs;
        public CustomBackdropAttribute(params string[] ids) => IDs = ids;
    }
}
