/*
 * xUnit tests of FilterFactory that drive it through the stubbed engine and the server folder
 * beside the test binaries. Each test gets a new camera tagged MainCamera from the field
 * initializer. Dispose destroys the camera's object, which removes any filters left on it and
 * stops it counting as Camera.main. The Load helper reads its result right after the call, so it
 * relies on loadFinished having run synchronously.
 */
using System;
using System.IO;
using System.Reflection;
using PostProcessing.Common;
using PostProcessing.PPS;
using PostProcessingModule;
using Tomato.Modularity;
using UnityEngine;
using Xunit;

// One class, so its tests run one at a time: they share the main camera and the console.
public class FilterFactoryTests : IDisposable
{
    private readonly Camera _camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

    public void Dispose() => UnityEngine.Object.Destroy(_camera.gameObject);

    private PostProcessingFilter[] Filters(Camera camera) => camera.gameObject.GetComponents<PostProcessingFilter>();

    // Loads as the host does; settings, when given, are first put on the sample server under resId.
    // Null when loadFinished was never called.
    private static (bool, GameObject)? Load(string resId, string settings = null, Camera camera = null)
    {
        if (settings != null)
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "server", resId), settings);
        (bool, GameObject)? result = null;
        FilterFactory.Instance.Load(resId, (ok, go) => result = (ok, go), null, camera);
        return result;
    }

    [Fact]
    public void TheHostStartsTheModule()
    {
        Assert.Equal("PostProcessingModule", typeof(FilterFactory).GetCustomAttribute<ModuleAttribute>().ModuleName);
        var stdout = Console.Out;
        var log = new StringWriter();
        // Output is captured only around Initialize and restored before any assert runs.
        Console.SetOut(log);
        FilterFactory.Instance.Initialize(null);
        Console.SetOut(stdout);
        Assert.Contains("Filter Factory Initalize!", log.ToString());
    }

    [Fact]
    public void LoadPutsEachFilterWithItsAssetsOnTheMainCamera()
    {
        float progress = 0;
        (bool ok, GameObject go) = (false, null);
        // No camera is passed; the asserts below expect the filters on the tagged main camera, in
        // settings order.
        FilterFactory.Instance.Load("sample_product", (o, g) => (ok, go) = (o, g), p => progress = p);
        Assert.True(ok);
        Assert.Equal(1f, progress);
        var filters = Filters(_camera);
        Assert.Equal(2, filters.Length);
        Assert.IsType<PostProcessingCorrection>(filters[0]);
        // The stub loader names each asset after its file, so these names are the resource ids in
        // the sample settings.
        Assert.Equal(("pps_shader", "pps_compute"), (filters[0].shader.name, filters[0].computeShader.name));
        Assert.IsType<CameraFilterPack_3D_Common>(filters[1]);
        Assert.Equal(("vignette_shader", "vignette_texture"), (filters[1].shader.name, filters[1].texture.name));
    }

    [Fact]
    public void SwitchingTheProductSwitchesItsFilters()
    {
        var (_, go) = Load("sample_product").Value;
        go.SetActive(false);
        Assert.All(Filters(_camera), f => Assert.False(f.enabled));
        go.SetActive(true);
        Assert.All(Filters(_camera), f => Assert.True(f.enabled));
        // Switching off only disables the filters; both stay on the camera.
        Assert.Equal(2, Filters(_camera).Length);
    }

    [Fact]
    public void DestroyingTheProductTakesItsFiltersOffTheGivenCamera()
    {
        var other = new GameObject("Other").AddComponent<Camera>();
        var (_, go) = Load("sample_product", camera: other).Value;
        // The filters go only on the camera passed in, not on the main one.
        Assert.Empty(Filters(_camera));
        Assert.Equal(2, Filters(other).Length);
        UnityEngine.Object.Destroy(go);
        Assert.Empty(Filters(other));
    }

    [Fact]
    public void GetBuildParamIsTheResourceIdOfALiveProduct()
    {
        var (_, go) = Load("sample_product").Value;
        Assert.Equal("sample_product", FilterFactory.Instance.GetBuildParam(go));
        Assert.Null(FilterFactory.Instance.GetDependResourceIDs(go));
        // An object that no Load produced gives null, as does a product after Destroy.
        Assert.Null(FilterFactory.Instance.GetBuildParam(new GameObject("Plain")));
        UnityEngine.Object.Destroy(go);
        Assert.Null(FilterFactory.Instance.GetBuildParam(go));
    }

    [Fact]
    public void LoadFailsForAnUnknownIdAndForSettingsThatAreNotXml()
    {
        Assert.Equal((false, null), Load("no_such_id"));
        // Comparing with (false, null) also checks that loadFinished was called, since the helper
        // gives null otherwise.
        Assert.Equal((false, null), Load("broken_settings", "not xml"));
    }

    [Fact]
    public void AFailedFilterLoadIsReportedAndLeavesNoFilters()
    {
        // An entry whose shader is not on the server: the load fails and no filter is left on the
        // camera.
        Assert.Equal((false, null), Load("missing_shader", "<PostProcessingConfig><PostProcessingFilterDatas><PostProcessingFilterData><ShaderId>missing</ShaderId></PostProcessingFilterData></PostProcessingFilterDatas></PostProcessingConfig>"));
        Assert.Empty(Filters(_camera));
        // With the tag removed no camera is main, so even the sample product fails to load.
        _camera.gameObject.tag = "Untagged";
        Assert.Equal((false, null), Load("sample_product"));
    }
}
