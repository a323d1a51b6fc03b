using UnityEngine;

/// <summary>
/// Shows an image from the asset bundles (an icon, a flag, a stage emblem) in the UITexture beside
/// it. ResourceManager hands over the type's default image at once, then the loaded one.
/// </summary>
public class AssetImageLoader : MonoBehaviour
{
    private UITexture m_texture;
    private string m_filename;
    private bool m_isPixelPerfect;
    private bool m_isHideDefault;

    private delegateImageLoading m_callback;

    /// <summary>
    /// is_pixel_perfect sizes the texture to the image; is_hide_default hides it until the image
    /// itself has loaded. arg picks the type's default (the equip type for item icons).
    /// </summary>
    public void SetUIImage(ResourceManager.ObjType type, string name, int save_type = 1, bool is_pixel_perfect = false, bool is_hide_default = false, int arg = 0)
    {
        Clear();

        m_filename = name;
        m_isPixelPerfect = is_pixel_perfect;
        m_isHideDefault = is_hide_default;
        m_callback = OnImageLoaded;
        MonoSingleton<ResourceManager>.Instance.GetImage(type, name, m_callback, save_type, arg);
    }

    // Cancels a pending load and empties the texture.
    public void Clear()
    {
        if (!string.IsNullOrEmpty(m_filename))
        {
            MonoSingleton<ResourceManager>.Instance.CancelReserve<delegateImageLoading>(m_filename, m_callback);
            m_filename = null;
        }

        if (GetTexture() != null)
        {
            m_texture.mainTexture = null;
        }
    }

    private UITexture GetTexture()
    {
        if (m_texture == null)
        {
            m_texture = GetComponent<UITexture>();
        }
        return m_texture;
    }

    private void OnImageLoaded(bool is_default, Texture2D tex)
    {
        if (GetTexture() == null) return;

        m_texture.mainTexture = tex;
        m_texture.enabled = !(is_default && m_isHideDefault);

        if (m_isPixelPerfect && tex != null)
        {
            m_texture.MakePixelPerfect();
        }
    }
}
