/*
 * Controls a UI object's place among its siblings and its parent Transform; Destroy takes an
 * optional time, 0f by default.
 */
using UnityEngine;

namespace Client.UI.Popups
{
    interface IHierarchicalObject
    {
        int GetSiblingIndex();
        void SetSiblingIndex(int index);
        void SetParent(Transform parent);
        void Destroy(float time = 0f);
    }
}
