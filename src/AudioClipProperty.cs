/*
 * Pairs a serializable name, clip and volume, and when no clip is assigned it loads one by that
 * name from Resources under Audio/Music and keeps it for later calls.
 */
using System;
using UnityEngine;
using Telrovel.Echelon;

namespace Telrovel.Echelon{
    [Serializable]
    public class AudioClipProperty{
        public string name;
        public AudioClip clip;
        public float volume = 1;

        public AudioClipProperty()
        {

        }

        public AudioClip GetClip()
        {
            if(clip == null)
            {
                clip = Resources.Load<AudioClip>(string.Format("Audio/Music/{0}",name));
            }
            return clip;
        }
    }
}
