/*
 * Attaches a post-processing config to a camera and keeps the shared PostProcessingManager in step
 * with this component's lifecycle. AddFilter must be called first: it stores the config and
 * camera, registers a component type for each filter, and then starts loading through the manager.
 * Enabling, disabling and destroying the component later switch the config on, switch it off, or
 * remove it, using the config's Name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PostProcessing.Common;
using PostProcessing.PPS;
using UnityEngine;

namespace PostProcessingModule
{
    public class FilterViewCtl : MonoBehaviour
    {
        internal string resId;
        private IAssetLoader _loader;
        private Camera      _camera;
        private static Stack<PostProcessingConfig> s_postProcessingConfigStack = new Stack<PostProcessingConfig>();
        private PostProcessingConfig _postProcessingConfig;
        /// <summary>
        /// 添加滤镜
        /// </summary>
        public void AddFilter(PostProcessingConfig postProcessingConfig, IAssetLoader loader
            , Action<AsyncResult> completeCb, Camera camera)
        {
            _camera = camera;
            _postProcessingConfig = postProcessingConfig;
            Debug.Log(UnityClassToString.ToString(postProcessingConfig, 4));
            // Types are registered before Load is called, so the manager already knows every
            // filter name's component type when loading starts.
            InitComponentType(postProcessingConfig, _camera);
            PostProcessingManager.Instance.Load(postProcessingConfig, loader, completeCb, _camera);
            _loader = loader;
        }

        private void OnDisable()
        {
            // This returns early when AddFilter has not run yet, for example when Unity calls
            // OnEnable inside AddComponent before any config is set.
            if (_postProcessingConfig == null)
                return;
            PostProcessingManager.Instance.ProductAble(_postProcessingConfig.Name, false, _camera);

        }

        private void OnEnable()
        {
            if (_postProcessingConfig == null)
                return;
            PostProcessingManager.Instance.ProductAble(_postProcessingConfig.Name, true, _camera);
        }

        private void OnDestroy()
        {
            if (_postProcessingConfig == null)
                return;
            // Removal is looked up by config Name and camera, so it matches the key used by Load
            // and ProductAble.
            PostProcessingManager.Instance.Remove(_postProcessingConfig.Name, _camera);
        }

        /// <summary>  
        /// 初始化Monobehaviour 
        /// </summary>  
        private void InitComponentType(PostProcessingConfig postProcessingConfig,Camera camera = null)
        {
            foreach (var filterData in postProcessingConfig.PostProcessingFilterDatas)
            {
                PostProcessingManager.Instance.AddComponentDic(filterData.FilterName, ComponentType(filterData.FilterName), camera);
            }
            
        }

        /// <summary>
        /// Only the exact, case-sensitive name "CameraFilterPack_PPS" maps to
        /// PostProcessingCorrection. Every other name, including null or a misspelling, falls back
        /// to CameraFilterPack_3D_Common.
        /// </summary>
        private Type ComponentType(string filterName)
        {
            if (filterName == "CameraFilterPack_PPS")
                return typeof(PostProcessingCorrection);
            else
                return typeof(CameraFilterPack_3D_Common);
        }
    }
}
