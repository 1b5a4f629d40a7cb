/*
 * Loads shaders, compute shaders and textures for post-processing in two stages. First ResFactory
 * resolves a resource id to a local file. Then ResLoader loads the asset from that path. Each
 * public method sends an empty or null local path straight to its callback as a null result and
 * does not call ResLoader. The same progress callback is passed to both stages, so reported
 * progress covers the resolve step and then the load step in turn.
 */
using System;
using PostProcessing.Common;
using UnityEngine;
using VLResFactory;

namespace PostProcessingModule
{
    internal class NdrLoader : IAssetLoader
    {
        private string _downloadPath;
        private ResLoader _loader = new ResLoader();

        public NdrLoader(string downloadPath)
        {
        }


        /// <summary>
        /// completeCb receives the local path on success and null when ResFactory reports an error,
        /// so callers treat a null or empty path as failure.
        /// </summary>
        private void LoadAsset(string resId, Action<string> completeCb, Action<float> progressCb = null)
        {
            // The progress handler receives a getter rather than a value, and it is called each
            // time to read the current fraction.
            ResFactory.Instance.GetAssetFile(resId, res =>
            {
                if (string.IsNullOrEmpty(res.Error))
                {
					Debug.Log(res.ResourceId + "     当前资源的平台为：" + res.Platform);
                    completeCb?.Invoke(res.LocalPath);
                }
                else
                {
                    Debug.LogError(res.Error);
                    completeCb?.Invoke(null);
                }
            }, getProgress => { progressCb?.Invoke(getProgress.Invoke()); }, false, "PLATFORM_FILE");
        }

        public void LoadShader(string resId, Action<Shader> completeCb, Action<float> progressCb = null)
        {
            LoadAsset(resId, localPath =>
            {
                if(string.IsNullOrEmpty(localPath))
                {
                    Debug.Log("DownShader:" + resId + "   is error!");
                    completeCb?.Invoke(null);
                    return;
                }

                Debug.Log("ToLoadShader:" + resId + "!");
                // The caller's completeCb goes directly to ResLoader, so on success it receives
                // the shader as ResLoader delivers it.
                _loader.LoadShader(localPath, completeCb, progressCb);
            }, progressCb);
        }

        public void LoadComputeShader(string resId, Action<ComputeShader> completeCb, Action<float> progressCb = null)
        {
            LoadAsset(resId, localPath =>
            {
                if (string.IsNullOrEmpty(localPath))
                {
                    Debug.Log("DownShader:" + resId + "   is error!");
                    completeCb?.Invoke(null);
                    return;
                }

                Debug.Log("ToLoadShader:" + resId + "!");
                // The log text matches the shader path, but the object loaded here is a
                // ComputeShader.
                _loader.LoadComputeShader(localPath, completeCb, progressCb);
            }, progressCb);
        }

        public void LoadTexture(string resId, Action<Texture2D> completeCb, Action<float> progressCb = null)
        {
            LoadAsset(resId, localPath =>
            {
                // Unlike the shader loaders, a failed texture download adds no log of its own
                // here. Only LoadAsset's error log appears.
                if (string.IsNullOrEmpty(localPath))
                {
                    completeCb?.Invoke(null);
                    return;
                }

                _loader.LoadTexture(localPath, completeCb, progressCb);
            }, progressCb);
        }
    }
}
