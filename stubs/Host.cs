// Stand-ins for the host's module framework and custom-type system: only the types the module uses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tomato.Modularity
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
        public bool OnDemand { get; set; }
    }

    public interface IModule
    {
        void Initialize(object parameter);
    }
}

namespace CustomTypeInterface
{
    public interface ICustomTypeFactory
    {
        void Load(string resId, Action<bool, GameObject> loadFinished, Action<float> loadProgress, object data = null);
        string GetBuildParam(GameObject obj);
        List<string> GetDependResourceIDs(GameObject go);
    }
}
