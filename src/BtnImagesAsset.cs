/*
 * Editor-created asset that pairs a button name with the sprites for its on and off states.
 */
namespace DigitalColoring
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "BtnImagesAsset", menuName = "ScriptableObjects/BtnImagesAsset")]
    public class BtnImagesAsset : ScriptableObject
    {
        public string btnName;
        public Sprite sprite_on;
        public Sprite sprite_off;
    }
}
