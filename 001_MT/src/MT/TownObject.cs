/*
 * Abstract base for town map objects, holding a name, a resource name and a local transform.
 * Subclasses create the scene object under a parent and extract data back from one. ApplyTransform
 * and ExtractTransform copy local position, rotation and scale in opposite directions.
 */
using Melvezo;
using System;
using UnityEngine;
using UnityEngine.U2D;

namespace MT
{
    public abstract class TownObject
    {
        public string Name;
        public string ResourceName;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;

        #region 팩토리 메소드

        public abstract System.Object CreateObject(GameObject parent);

        #endregion

        public abstract void ExtractData(GameObject gameObject);

        public virtual void ApplyTransform(GameObject gameObject)
        {
            gameObject.transform.localPosition = Position;
            gameObject.transform.localRotation = Rotation;
            gameObject.transform.localScale = Scale;
        }

        public virtual void ExtractTransform(GameObject gameObject)
        {
            Position = gameObject.transform.localPosition;
            Rotation = gameObject.transform.localRotation;
            Scale = gameObject.transform.localScale;
        }
    }
}
