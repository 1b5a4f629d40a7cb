/*
 * Turns a product's XML settings into filter components on a camera and tracks them so they can be
 * switched later. Each filter name must first be mapped to a component type for that camera with
 * AddComponentDic. Load then adds one component per filter entry, fills its asset fields through
 * an IAssetLoader and reports one AsyncResult once every load has called back. The filters are
 * kept under the pair of camera and product name, which ProductAble and Remove use to enable,
 * disable or destroy them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace PostProcessing.Common
{
    /// <summary>
    /// A post-processing product's settings: its filters, read from XML.
    /// </summary>
    public class PostProcessingConfig
    {
        public string Name;
        public List<PostProcessingFilterData> PostProcessingFilterDatas = new List<PostProcessingFilterData>();
    }

    /// <summary>
    /// One filter and the ids of the resources it needs; an empty id is not loaded.
    /// </summary>
    public class PostProcessingFilterData
    {
        public string FilterName;
        public string ShaderId;
        public string ComputeShaderId;
        public string TextureId;
    }

    public interface IAssetLoader
    {
        void LoadShader(string resId, Action<Shader> completeCb, Action<float> progressCb = null);
        void LoadComputeShader(string resId, Action<ComputeShader> completeCb, Action<float> progressCb = null);
        void LoadTexture(string resId, Action<Texture2D> completeCb, Action<float> progressCb = null);
    }

    public class AsyncResult
    {
        public bool IsSuccess;
        public string ErrorMsg;
    }

    /// <summary>
    /// A filter put on a camera, holding the assets loaded for it.
    /// </summary>
    public class PostProcessingFilter : MonoBehaviour
    {
        public Shader shader;
        public ComputeShader computeShader;
        public Texture2D texture;
    }

    /// <summary>
    /// Puts products' filters on cameras and switches and removes them by product name.
    /// </summary>
    public class PostProcessingManager
    {
        private static PostProcessingManager _instance;
        /// <summary>
        /// Created on first access and shared by every caller, so the mappings and products below
        /// last for the whole process.
        /// </summary>
        public static PostProcessingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PostProcessingManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The same filter name may map to different component types on different cameras; a later
        /// AddComponentDic for the same pair overwrites the earlier one.
        /// </summary>
        private readonly Dictionary<(Camera, string), Type> _componentTypes = new Dictionary<(Camera, string), Type>();
        private readonly Dictionary<(Camera, string), List<PostProcessingFilter>> _products = new Dictionary<(Camera, string), List<PostProcessingFilter>>();

        public void AddComponentDic(string filterName, Type componentType, Camera camera)
        {
            _componentTypes[(camera, filterName)] = componentType;
        }

        public void Load(PostProcessingConfig config, IAssetLoader loader, Action<AsyncResult> completeCb, Camera camera)
        {
            if (camera == null)
            {
                // IsSuccess keeps its default false, and nothing is registered or added.
                completeCb?.Invoke(new AsyncResult { ErrorMsg = "No camera for " + config.Name });
                return;
            }
            var filters = new List<PostProcessingFilter>();
            // Registered before any load starts; a second Load of the same product on the same
            // camera replaces this list, so Remove then reaches only the newer filters.
            _products[(camera, config.Name)] = filters;
            string error = null;
            // One count is held until every load has been started, so completeCb runs once, after the last.
            int pending = 1;
            // Only the first failing id is kept. Example: one entry with a shader and a texture
            // takes pending from 1 to 3; if the loader calls back at once, those callbacks bring
            // it to 1, and the final done below makes it 0, so completeCb fires only once.
            Action<bool, string> done = (loaded, resId) =>
            {
                if (!loaded && error == null)
                    error = "Failed to load " + resId;
                if (--pending == 0)
                    completeCb?.Invoke(new AsyncResult { IsSuccess = error == null, ErrorMsg = error });
            };
            foreach (var data in config.PostProcessingFilterDatas)
            {
                // Throws KeyNotFoundException unless AddComponentDic mapped this filter name for
                // this camera; components added for earlier entries stay on the object.
                var filter = (PostProcessingFilter)camera.gameObject.AddComponent(_componentTypes[(camera, data.FilterName)]);
                filters.Add(filter);
                if (!string.IsNullOrEmpty(data.ShaderId))
                {
                    pending++;
                    // The asset passes through UnityEngine.Object's implicit bool, so a null asset
                    // counts as a failure; the field is set either way.
                    loader.LoadShader(data.ShaderId, asset => { filter.shader = asset; done(asset, data.ShaderId); });
                }
                if (!string.IsNullOrEmpty(data.ComputeShaderId))
                {
                    pending++;
                    loader.LoadComputeShader(data.ComputeShaderId, asset => { filter.computeShader = asset; done(asset, data.ComputeShaderId); });
                }
                if (!string.IsNullOrEmpty(data.TextureId))
                {
                    pending++;
                    loader.LoadTexture(data.TextureId, asset => { filter.texture = asset; done(asset, data.TextureId); });
                }
            }
            // Releases the held count; with no entries, or no ids, this call alone completes with
            // IsSuccess true.
            done(true, null);
        }

        public void ProductAble(string name, bool enable, Camera camera)
        {
            // A pair that was never loaded, or was removed, is ignored.
            if (_products.TryGetValue((camera, name), out var filters))
                foreach (var filter in filters)
                    filter.enabled = enable;
        }

        public void Remove(string name, Camera camera)
        {
            // The entry is removed first, so calling again for the same pair does nothing.
            if (_products.Remove((camera, name), out var filters))
                foreach (var filter in filters)
                    UnityEngine.Object.Destroy(filter);
        }
    }

    public static class XmlUtils
    {
        /// <summary>
        /// Null when the text is not a T in XML.
        /// </summary>
        public static T LoadFromXml<T>(string xml) where T : class
        {
            try
            {
                // XmlSerializer wraps malformed XML or a wrong root element in
                // InvalidOperationException; a null xml makes StringReader throw
                // ArgumentNullException, which is not caught.
                return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
            }
            catch (InvalidOperationException e)
            {
                Debug.LogError(e.Message);
                return null;
            }
        }
    }

    public static class UnityClassToString
    {
        /// <summary>
        /// A readable dump of an object's public fields, nested objects and lists down to depth.
        /// </summary>
        public static string ToString(object obj, int depth)
        {
            if (obj == null)
                return "null";
            // IConvertible is tested first, so a string prints whole instead of as a list of
            // chars, and depth bounds the recursion. Example: depth 1 on a PostProcessingConfig
            // prints Name, but its list reaches depth 0 and prints only the list type's ToString.
            if (obj is IConvertible || depth <= 0)
                return obj.ToString();
            if (obj is IEnumerable list)
                return "[" + string.Join(", ", list.Cast<object>().Select(item => ToString(item, depth - 1))) + "]";
            return obj.GetType().Name + " { " + string.Join(", ", obj.GetType().GetFields().Select(f => f.Name + " = " + ToString(f.GetValue(obj), depth - 1))) + " }";
        }
    }
}
