/*
 * Switches the interface's fonts to a language-specific set: on start it compares the current
 * language with the Japanese field and points each font in the FontReferences prefab at the
 * matching font from the chosen atlas set.
 */
using UnityEngine;

namespace UserInterface
{
    public class LocalizationAtlasHelper : MonoBehaviour
    {
        public LocalizationAtlasObject ReferenceAtlases;
        public LocalizationAtlasObject DefaultAtlases;
        public LocalizationAtlasObject JapaneseAtlases;
        public string Japanese;

        void Start()
        {
            OnLocalize(Localization.instance);
        }

        void OnLocalize(Localization localization)
        {
            // An exact string match; any other language falls back to the default set.
            if (localization.currentLanguage == Japanese)
            {
                SetAtlases(JapaneseAtlases);
            }
            else
            {
                SetAtlases(DefaultAtlases);
            }
        }

        private void SetAtlases(LocalizationAtlasObject atlas)
        {
            // Loads the prefab asset itself, not a scene instance, so the replacements are set on
            // that asset.
            GameObject referenceHolder = Resources.Load<GameObject>("FontReferences");
            referenceHolder.transform.FindChild("Text_Small").GetComponent<UIFont>().replacement = atlas.TextSmall;
            referenceHolder.transform.FindChild("Text_Medium").GetComponent<UIFont>().replacement = atlas.TextMedium;
            referenceHolder.transform.FindChild("Headers_Small").GetComponent<UIFont>().replacement = atlas.HeadersSmall;
            referenceHolder.transform.FindChild("Headers_Medium").GetComponent<UIFont>().replacement = atlas.HeadersMedium;
            referenceHolder.transform.FindChild("Headers_Large").GetComponent<UIFont>().replacement = atlas.HeadersLarge;
        }
    }
}
