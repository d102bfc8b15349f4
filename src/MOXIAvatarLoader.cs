using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TriLibCore;
using TriLibCore.SFB;
using TriLibCore.Utils;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class MOXIAvatarLoader : IOAssetLoader
{
    protected Action<string> OnSelect;
    private IList<ItemWithStream> targetItem = null;

    public static MOXIAvatarLoader Create()
    {
        var go = new GameObject("AssetLoaderFilePicker");
        var assetLoaderFilePicker = go.AddComponent<MOXIAvatarLoader>();
        assetLoaderFilePicker.AutoDestroy = true;
        return assetLoaderFilePicker;
    }

    public void LoadModelFromFilePicker(string title, Action<string> onSelect, Action<IContextualizedError> onError, bool haltTask = false, string[] extensions = null, string defaultPath = null)
    {
        OnSelect = onSelect;
        OnError = onError;
        HaltTask = haltTask;
        if (extensions == null)
        {
            extensions = new string[] { "fbx", "vrm" };
        }
       
        try
        {
            StandaloneFileBrowser.OpenFilePanelAsync(title, defaultPath, GetCustomExtensions(extensions), false, OnItemsWithStreamSelectedFinish);
        }
        catch (Exception)
        {
            Dispatcher.InvokeAsync(DestroyMe);
            throw;
        }
    }

    private void OnItemsWithStreamSelectedFinish(IList<ItemWithStream> itemsWithStream)
    {
        if (itemsWithStream != null)
        {
            targetItem = itemsWithStream;
            Dispatcher.InvokeAsync(HandleFileLoadingFinish);
        }
        else
        {
            if (AutoDestroy)
            {
                DestroyMe();
            }
        }
    }

    private void HandleFileLoadingFinish()
    {
        StartCoroutine(DoHandleFileLoadingFinish());
    }

    IEnumerator DoHandleFileLoadingFinish()
    {
        foreach(var item in targetItem)
        {
            OnSelect(item.Name);
            
            if (AutoDestroy)
            {
                DestroyMe();
            }
            
            yield break;
        }
    }

    private ExtensionFilter[] GetCustomExtensions(params string[] extensions)
    {
        var extensionFilterList = new List<ExtensionFilter>();
        var acceptedExtensionList = new List<string>();
        for (int i = 0; i < extensions.Length; i++)
        {
            extensionFilterList.Add(new ExtensionFilter("." + extensions[i], extensions[i]));
            acceptedExtensionList.Add(extensions[i]);
        }

        extensionFilterList.Add(new ExtensionFilter("All Files", "*"));
        extensionFilterList.Insert(0, new ExtensionFilter("Accepted Files", acceptedExtensionList.ToArray()));

        return extensionFilterList.ToArray();
    }
}
