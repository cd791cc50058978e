/*
 * Adds shorthand extension methods to Color, Vector2, GameObject, Transform, Collider2D and
 * string. Most GameObject helpers read or write the local transform, and several 2D setters force
 * scale z to 1 or position z to 0. The parenting helpers set local position right after
 * reparenting, and the activation helpers call SetActive only when the state would change. The
 * string pair encrypts with Triple DES, keyed by an MD5 hash of the key text, and returns Base64
 * text that Decrypt turns back into the original string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

namespace Telrovel.Echelon{
    public static class ClassExtensions{

        /// <summary>
        /// Returns a copy with only alpha replaced, so the Color it is called on keeps its own
        /// alpha.
        /// </summary>
        public static Color FromAlpha(this Color instance,float alpha) {
            return new Color(instance.r, instance.g, instance.b, alpha);
        }

        public static Vector2 Round(this Vector2 instance)
        {
            // Mathf.Round sends halves to the even number, so (2.5, -1.6) becomes (2, -2).
            return new Vector2(Mathf.Round(instance.x),Mathf.Round(instance.y));
        }

        public static float GetAngle(this GameObject instance)
        {
            // Unity reports the angle in the 0 to 360 range, so an angle set to -90 reads back as
            // 270.
            return instance.transform.localEulerAngles.z;
        }

        public static void SetAngle(this GameObject instance,float value)
        {
            // Overwrites the whole local rotation, so any x or y rotation is cleared to 0.
            instance.transform.localEulerAngles = new Vector3(0,0,value);
        }

        public static void SetScale(this GameObject instance,float value)
        {
            // Uniform 2D scale: x and y take value and z is set to 1.
            instance.transform.localScale = new Vector3(value,value,1);
        }
        
        public static void SetScale(this GameObject instance,float x,float y)
        {
            instance.transform.localScale = new Vector3(x,y,1);
        }

        public static void SetScale(this GameObject instance,float x,float y,float z)
        {
            instance.transform.localScale = new Vector3(x,y,z);
        }
        
        public static void SetScale(this GameObject instance,Vector2 scale)
        {
            instance.transform.localScale = new Vector3(scale.x,scale.y,1);
        }

        public static void SetScale(this GameObject instance,Vector3 scale)
        {
            instance.transform.localScale = scale;
        }

        public static Vector3 GetScale(this GameObject instance)
        {
            return instance.transform.localScale;
        }

        public static float GetWidth(this GameObject instance)
        {
            return instance.transform.localScale.x;
        }

        public static float GetHeight(this GameObject instance)
        {
            return instance.transform.localScale.y;
        }

        public static void SetWidth(this GameObject instance,float value)
        {
            // Replaces scale z with 1 instead of keeping it, just as SetHeight does.
            instance.transform.localScale = new Vector3(value,instance.transform.localScale.y,1);
        }

        public static void SetHeight(this GameObject instance,float value)
        {
            instance.transform.localScale = new Vector3(instance.transform.localScale.x,value,1);
        }

        public static void SetPosition(this GameObject instance,float x,float y)
        {
            // The x and y setters, and the Vector2 overload, zero local z, while SetX, SetY and
            // SetZ keep the other two axes.
            instance.transform.localPosition = new Vector3(x,y,0);
        }

        public static void SetPosition(this GameObject instance,Vector2 position)
        {
            instance.transform.localPosition = new Vector3(position.x,position.y,0);
        }

        public static void SetX(this GameObject instance,float value)
        {
            instance.transform.localPosition = new Vector3(value,instance.transform.localPosition.y,instance.transform.localPosition.z);
        }
        public static void SetY(this GameObject instance,float value)
        {
            instance.transform.localPosition = new Vector3(instance.transform.localPosition.x,value,instance.transform.localPosition.z);
        }

        public static void SetZ(this GameObject instance,float value)
        {
            instance.transform.localPosition = new Vector3(instance.transform.localPosition.x,instance.transform.localPosition.y,value);
        }

        public static Vector2 GetPosition(this GameObject instance)
        {
            // The conversion to Vector2 drops local z.
            return instance.transform.localPosition;
        }

        public static float GetX(this GameObject instance)
        {
            return instance.transform.localPosition.x;
        }

        public static float GetY(this GameObject instance)
        {
            return instance.transform.localPosition.y;
        }

        public static void SetParent(this GameObject instance,GameObject parent)
        {
            // Setting transform.parent keeps the world position, so the next line moves the object
            // to the parent's local origin.
            instance.transform.parent = parent.transform;
            instance.SetPosition(Vector2.zero);
        }

        public static void SetParent(this GameObject instance,GameObject parent,Vector2 position)
        {
            instance.transform.parent = parent.transform;
            instance.SetPosition(position);
        }

        public static GameObject GetParent(this GameObject instance)
        {
            // Needs a parent: on a root object transform.parent is null, and reading gameObject
            // from it fails.
            return instance.transform.parent.gameObject;
        }

        public static void AddChild(this GameObject instance,GameObject child)
        {
            child.transform.parent = instance.transform;
            child.SetPosition(Vector2.zero);
        }

        public static GameObject GetChild(this GameObject instance,string name)
        {
            // When no child has that name the lookup gives null, and reading gameObject from it
            // fails instead of returning null.
            return instance.transform.FindChild(name).gameObject;
        }

        public static GameObject GetChild(this GameObject instance,int index)
        {
            return instance.transform.GetChild(index).gameObject;
        }

        public static System.Collections.Generic.ICollection<GameObject> GetChildren(this GameObject instance)
        {
            // Builds a new list in child index order, so later changes to the hierarchy do not
            // change a list that has already been returned.
            var output = new List<GameObject>();
            for(var i = 0; i < instance.transform.childCount;i++)
            {
                output.Add(instance.transform.GetChild(i).gameObject);
            }
            return output;
        }

        public static int GetChildCount(this GameObject instance)
        {
            return instance.transform.childCount;
        }

        public static bool IsActive(this GameObject instance)
        {
            return instance.activeSelf;
        }

        public static void Activate(this GameObject instance)
        {
            // activeSelf ignores parents, so an object under an inactive parent stays hidden after
            // this call.
            if(!instance.activeSelf)
            {
                instance.SetActive(true);
            }
        }

        public static void ActivateChildren(this GameObject instance)
        {
            // Affects direct children only, not deeper descendants.
            foreach(GameObject go in instance.GetChildren())
            {
                go.Activate();
            }
        }

        public static void Passivate(this GameObject instance)
        {
            if(instance.activeSelf)
            {
                instance.SetActive(false);
            }
        }

        public static void PassivateChildren(this GameObject instance)
        {
            foreach(GameObject go in instance.GetChildren())
            {
                go.Passivate();
            }
        }

        public static Transform TF(this GameObject instance)
        {
            return instance.transform;
        }

        public static RectTransform RTF(this GameObject instance)
        {
            // The as cast gives null when the transform is a plain Transform and not a
            // RectTransform.
            return instance.transform as RectTransform;
        }

        public static GameObject GO(this Transform instance)
        {
            return instance.gameObject;
        }

        //////////////////////////////////////////
        //
        //  COLLIDER
        //
        //
        /////////////////////////////////////
        public static GameObject GO(this Collider2D instance)
        {
            return instance.gameObject;
        }

        public static GameObject GetParent(this Collider2D instance)
        {
            // Has the same parent requirement as the GameObject overload.
            return instance.gameObject.GetParent();
        }

        //////////////////////////////////////////////
        ////
        // ENCRYPTION
        ///
        ////
        ///////////////////////////////////////////
        public static string Encrypt(this string instance, string key){
            // Null or empty input returns null, so an empty string does not come back as itself.
            if(String.IsNullOrEmpty(instance)){
                return null;
            }

            // A null key passes the text through unchanged, and Decrypt does the same, so a round
            // trip with no key returns the input.
            if(key == null){
                return instance;
            }

            byte[] resultArray;
            UTF8Encoding utf8 = new UTF8Encoding();
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            // The 16-byte MD5 digest serves as a two-key Triple DES key, in which the first 8
            // bytes are reused as the third key.
            byte[] TDESKey = hashProvider.ComputeHash(utf8.GetBytes(key));
            TripleDESCryptoServiceProvider tdesAlgorithm   = new TripleDESCryptoServiceProvider();
            tdesAlgorithm.Key = TDESKey;
            // ECB uses no IV, which is why none is stored with the output; Decrypt must use the
            // same mode and padding.
            tdesAlgorithm.Mode = CipherMode.ECB;
            tdesAlgorithm.Padding = PaddingMode.PKCS7;
            byte[] dataToEncrypt    = utf8.GetBytes(instance);
            try
            {
                ICryptoTransform crypto = tdesAlgorithm.CreateEncryptor();
                // PKCS7 pads up to whole 8-byte blocks: 5 UTF-8 bytes become 8 and exactly 8
                // become 16, and Base64 then turns 8 bytes into 12 characters.
                resultArray = crypto.TransformFinalBlock(dataToEncrypt, 0,dataToEncrypt.Length);
            }
            finally
            {
                // Both providers are cleared even when the transform throws.
                tdesAlgorithm.Clear();
                hashProvider.Clear();
            }
            return Convert.ToBase64String(resultArray);
        }

        public static string Decrypt(this string instance, string key){
            if(String.IsNullOrEmpty(instance)){
                return null;
            }

            if(key == null){
                return instance;
            }
            byte[] resultArray;
            UTF8Encoding utf8 = new UTF8Encoding();
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = hashProvider.ComputeHash(utf8.GetBytes(key));
            TripleDESCryptoServiceProvider decoder   = new TripleDESCryptoServiceProvider();
            decoder.Key = TDESKey;
            decoder.Mode = CipherMode.ECB;
            decoder.Padding = PaddingMode.PKCS7;
            // Invalid Base64 throws here, before the try, and a wrong key usually shows up as a
            // padding error from TransformFinalBlock.
            byte[] dataToDecrypt    = Convert.FromBase64String(instance);
            try
            {
                ICryptoTransform crypto = decoder.CreateDecryptor();
                resultArray = crypto.TransformFinalBlock(dataToDecrypt, 0,dataToDecrypt.Length);
            }
            finally
            {
                decoder.Clear();
                hashProvider.Clear();
            }
            return utf8.GetString(resultArray);
            }


    }
}
