// The host's part: a main camera, the module started, each resource id on the command line loaded.
using System;
using System.Linq;
using PostProcessing.Common;
using PostProcessingModule;
using UnityEngine;

// The MainCamera tag matters: the tests expect Load without a camera to put filters on the camera
// with that tag, and to fail when no camera has it.
Camera camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
FilterFactory factory = FilterFactory.Instance;
factory.Initialize(null);

void PrintFilters(string when)
{
    Console.WriteLine(when + ":");
    // Where(a => a) uses UnityEngine.Object's implicit bool, so null or destroyed assets are left
    // out.
    foreach (var f in camera.gameObject.GetComponents<PostProcessingFilter>())
        Console.WriteLine($"  {f.GetType().Name} enabled={f.enabled} assets={string.Join(",", new Asset[] { f.shader, f.computeShader, f.texture }.Where(a => a).Select(a => a.name))}");
}

foreach (string resId in args)
{
    // Each argument is loaded in turn, and its callback prints the product's filters as the object
    // is switched off, switched on and destroyed.
    factory.Load(resId, (ok, go) =>
    {
        Console.WriteLine($"Load {resId}: {(ok ? "succeeded" : "failed")}");
        if (!ok)
            return;
        Console.WriteLine("GetBuildParam: " + factory.GetBuildParam(go));
        PrintFilters("Filters");
        go.SetActive(false);
        PrintFilters("Switched off");
        go.SetActive(true);
        PrintFilters("Switched on");
        UnityEngine.Object.Destroy(go);
        PrintFilters("Destroyed");
    }, p => Console.WriteLine($"Progress {resId}: {p:P0}"));
}
