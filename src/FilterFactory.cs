/*
 * Loads a post-processing filter by resource id. The resource factory fetches a config file, which
 * is parsed as XML into a PostProcessingConfig. A new GameObject with a FilterViewCtl then
 * receives the config, a shared loader rooted at the streaming assets files folder, and a camera.
 * loadFinished gets true and the object only when the filter reports success; download errors, a
 * null config or a failed filter give false and null. GetBuildParam reads the resource id back
 * from such an object.
 */
using CustomTypeInterface;
using PostProcessing.Common;
using Tomato.Modularity;
using UnityEngine;
using VLResFactory;
using System;
using System.IO;
using System.Collections.Generic;

namespace PostProcessingModule
{

    [Module(ModuleName = "PostProcessingModule", OnDemand = true)]
    public class FilterFactory : ICustomTypeFactory, IModule
    {
        private static FilterFactory _instance;
        public static FilterFactory Instance
        {
            get
            {
                // The shared factory is created on the first read of Instance and reused
                // afterwards.
                if (_instance == null)
                {
                    _instance = new FilterFactory();
                }
                return _instance;
            }
        }

        private string _downloadPath = string.Format("{0}/files/", Application.streamingAssetsPath);
        private readonly Dictionary<GameObject, string> _objectDict = new Dictionary<GameObject, string>();

        private NdrLoader _resLoader = new NdrLoader(Application.streamingAssetsPath + "/files");

        /// <summary>
        /// Returns the resource id stored on the object's FilterViewCtl, or null when the object
        /// has no such component.
        /// </summary>
        public string GetBuildParam(GameObject obj)
        {
            FilterViewCtl component = obj.GetComponent<FilterViewCtl>();
            if (component)
            {
                return component.resId;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// No dependent resources are reported; callers receive null rather than an empty list.
        /// </summary>
        public List<string> GetDependResourceIDs(GameObject go)
        {
            return null;
        }
        public void Initialize(object parameter)
        {
            Debug.Log("<color=yellow>Filter Factory Initalize! </color>");
        }


        public void Load(string resId, Action<bool, GameObject> loadFinished, Action<float> loadProgress, object data = null)
        {
            Debug.Log("开始下载：" + resId);
            VLResFactory.ResFactory.Instance.GetAssetFile(resId, (res) =>
            {
                Debug.Log("downloadRes:" + UnityClassToString.ToString(res, 3));
                if (!string.IsNullOrEmpty(res.Error))
                {
                    Debug.LogError(res.Error);
                    if (loadFinished != null)
                    {
                        loadFinished(false, null);
                    }
                    return;
                }
                // The downloaded file is read from its local path as text; a null result ends the
                // load with false.
                PostProcessingConfig config = XmlUtils.LoadFromXml<PostProcessingConfig>(File.ReadAllText(res.LocalPath));
                if (config == null)
                {
                    Debug.Log("PostProcessingConfig is null!");
                    if (loadFinished != null)
                    {
                        loadFinished(false, null);
                    }
                    return;
                }
                // The config name is set to the resource id, matching the GameObject's name.
                config.Name = resId;
                GameObject go = new GameObject(resId);
                FilterViewCtl filter = go.AddComponent<FilterViewCtl>();
                filter.resId = resId;
                // data serves as the target camera only if it is a Camera; null or any other type
                // falls back to Camera.main.
                Camera defaultCamera = data as Camera;
                if (defaultCamera == null)
                    defaultCamera = Camera.main;
                filter.AddFilter(config, _resLoader, (r) =>
                {
                    if (r.IsSuccess)
                    {
                        if (loadFinished != null)
                        {
                            loadFinished(r.IsSuccess, filter.gameObject);
                        }
                    }
                    else
                    {
                        Debug.Log("成品加载失败：" + r.ErrorMsg);
                        // Removes the partly built object so a failed load leaves nothing in the
                        // scene.
                        UnityEngine.Object.Destroy(filter.gameObject);
                        if (loadFinished != null)
                        {
                            loadFinished(false, null);
                        }
                    }
                }, defaultCamera);
            }, (getProgress) => {
                if (loadProgress != null)
                {
                    // Progress arrives as a function, which is invoked to obtain the current
                    // value.
                    loadProgress(getProgress.Invoke());
                }
            }, false, "CONFIG_FILE");


        }
    }

}
