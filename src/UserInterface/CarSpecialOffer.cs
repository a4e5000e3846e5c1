/*
 * Serializable pair of a language code and an image GameObject.
 */
using System;
using UnityEngine;

namespace UserInterface
{
    [Serializable]
    public class CarSpecialOffer
    {
        public string LanguageCode;
        public GameObject Image;
    }
}
