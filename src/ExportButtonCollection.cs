/*
 * Wraps a list of BlixxExport under sfx_items as the JSON object root. CreateFromJSON expects
 * {"sfx_items":[…]}, and ToJSON emits that shape pretty-printed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


[Serializable]
public class ExportButtonCollection {

    public List<BlixxExport> sfx_items;


    public static ExportButtonCollection CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<ExportButtonCollection>(jsonString);
    }

    public static string ToJSON (ExportButtonCollection collection) {
        return JsonUtility.ToJson(collection, true);
    }

   

    
}
