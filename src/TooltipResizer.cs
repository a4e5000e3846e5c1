using System;
using UnityEngine;
// ReSharper disable InconsistentNaming

/// <summary>
/// Adjust tooltip size to fit it's content.
/// </summary>
[ExecuteInEditMode]
public class TooltipResizer : MonoBehaviour
{
    /// <summary>
    /// Label reference.
    /// </summary>
    public UILabel Label;

    /// <summary>
    /// Localize language string from this label.
    /// </summary>
    public UILocalize Localize;

    /// <summary>
    /// Background reference.
    /// </summary>
    public UISprite Background;

    /// <summary>
    /// Free space from both sides of the template label.
    /// </summary>
    public int SideSpace = 20;

    /// <summary>
    /// Resizes each time the tooltip is enabled, so the background follows its current text.
    /// </summary>
    private void OnEnable()
    {
        try
        {
            // Localizing only in play mode leaves edit-mode labels as authored; this script also
            // runs in the editor.
            if (Application.isPlaying)
            {
                Localize.Localize();
            }

            // Width is label width plus SideSpace on each side, e.g. a 150-wide label with
            // SideSpace 20 gives 190.
            Background.width = SideSpace * 2 + (int)Label.localSize.x;
        }
        catch (Exception)
        {
            // Any error, such as an unset reference, is logged with the object's name instead of
            // stopping OnEnable.
            Debug.LogWarning("Wyłącz tooltip! " + gameObject.name);
        }
    }
}
