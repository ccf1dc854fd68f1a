/*
 * Gives JsonUtility an object root holding the sfx_items list. CreateFromJSON expects
 * {"sfx_items":[…]}, and ToJSON writes that shape pretty-printed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


[Serializable]
public class ButtonCollection {

    public List<BlixxButton> sfx_items;


    public static ButtonCollection CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<ButtonCollection>(jsonString);
    }

    public static string ToJSON (ButtonCollection collection) {
        return JsonUtility.ToJson(collection, true);
    }

   

    
}
