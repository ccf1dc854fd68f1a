/*
 * Carries the same button data as BlixxButton but without the AudioClip or liked flag, so it suits
 * serialisation. Its constructor sets every field, including the file name and the enabled flag.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class BlixxExport {

    public long id;
    public string name;
    public string file;  
    public int category;
    public int likeCount;
    public DateTime dateCreated;
    public bool enabled;

    public BlixxExport(long _id, string _name, string _filename, int _category, int _likeCount, DateTime _created, bool _enabled) {

        Id = _id;
        Name = _name;
        file = _filename;
        Category = _category;
        LikeCount = _likeCount;
        dateCreated = _created;
        enabled = _enabled;
    }

    public long Id {
        get { return id; }
        set { id = value;}
    }

    public string Name {
        get { return name; }
        set { name = value; }
    }

    public int Category {
        get { return category; }
        set { category = value; }
    }   

    public int LikeCount {
        get { return likeCount; }
        set { likeCount = value; }
    }   

    /// <summary>
    /// Wraps the bare array as {"sfx_items":[…]} because JsonUtility cannot parse a top-level
    /// array.
    /// </summary>
    public static List<BlixxExport> CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<ExportButtonCollection>("{\"sfx_items\":" + jsonString + "}").sfx_items;
    }

   

    
}
