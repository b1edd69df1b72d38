/*
 * Shows a menu character under one transform. SetCharacterType hides every child, shows the child
 * named after the type, and shows the Locked overlay when the character is not bought. Show and
 * Hide toggle the whole object. The pose methods fire animator triggers on the shown model and do
 * nothing before a type is set.
 */
using Client.Game;
using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// 3D-персонаж меню: модель выбранного типа (закрытая, если не куплен) и его позы.
    /// </summary>
    internal class Character3d
    {
        private readonly Transform transform;
        private Transform model;
        private GameObject locked;

        public Character3d(Transform transform)
        {
            this.transform = transform;
            locked = transform.Find("Locked").gameObject;
        }

        public bool Enabled
        {
            get { return transform.gameObject.activeSelf; }
        }

        public void SetCharacterType(CharacterType type, bool isBought)
        {
            // This also hides Locked, which is a child too; it is set again below.
            foreach (Transform child in transform)
                child.gameObject.SetActive(false);
            // Child names must match the enum names. A missing child leaves model null and the
            // next line throws.
            model = transform.Find(type.ToString());
            model.gameObject.SetActive(true);
            locked.SetActive(!isBought);
        }

        public void Show()
        {
            transform.gameObject.SetActive(true);
        }

        public void Hide()
        {
            transform.gameObject.SetActive(false);
        }

        public void Update()
        {
        }

        public void SetMatchSearchingPose()
        {
            // Only a null model is skipped, so the chosen model must carry an Animator.
            model?.GetComponent<Animator>().SetTrigger(AnimatorHashes.PreparationPoseUI);
        }

        public void CancelMatchSearchingPose()
        {
            model?.GetComponent<Animator>().SetTrigger(AnimatorHashes.InspectionPoseUI);
        }

        public void PlayCharacterUnlocked()
        {
            // The lock overlay is hidden even if no model has been chosen yet.
            locked.SetActive(false);
            model?.GetComponent<Animator>().SetTrigger(AnimatorHashes.UnlockedPoseUI);
        }
    }
}
