/*
 * Holds one sound button's data in public fields that JsonUtility reads and writes, with
 * properties wrapping most of them. The parameterised constructor fills everything except file and
 * enabled. The default constructor uses -1 as the "not yet assigned" Id and Category.
 * CreateFromJSON turns a bare JSON array into a list through ButtonCollection.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class BlixxButton {

    public long id;
    public string name;
    public string file;
    public AudioClip audio;
    public int category;
    public int likeCount;
    public bool userLiked;
    public DateTime dateCreated;
    public bool enabled;

    /// <summary>
    /// The int _id widens into the long id field.
    /// </summary>
    public BlixxButton(int _id, string _name, AudioClip _audio, int _category, int _likeCount, DateTime _created, bool _userLiked) {

        Id = _id;
        Name = _name;
        Audio = _audio;
        Category = _category;
        LikeCount = _likeCount;
        dateCreated = _created;
        UserLiked = _userLiked;
    }

    /// <summary>
    /// file stays null and enabled false, and dateCreated takes the current local time.
    /// </summary>
    public BlixxButton() {
        Id = -1;
        Name = string.Empty;
        Audio = null;
        Category = -1;
        LikeCount = 0;
        dateCreated = DateTime.Now;
        UserLiked = false;
    }

    public long Id {
        get { return id; }
        set { id = value;}
    }

    public string Name {
        get { return name; }
        set { name = value; }
    }

    public AudioClip Audio {
        get { return audio; }
        set { audio = value; }
    }

    public int Category {
        get { return category; }
        set { category = value; }
    }   

    public int LikeCount {
        get { return likeCount; }
        set { likeCount = value; }
    }

    public bool UserLiked {
        get { return userLiked; }
        set { userLiked = value; }
    }

    /// <summary>
    /// JsonUtility cannot parse a top-level array, so "[{…},{…}]" is wrapped as
    /// {"sfx_items":[{…},{…}]} before parsing.
    /// </summary>
    public static List<BlixxButton> CreateFromJSON(string jsonString) {
        return JsonUtility.FromJson<ButtonCollection>("{\"sfx_items\":" + jsonString + "}").sfx_items;
    }

   

    
}
