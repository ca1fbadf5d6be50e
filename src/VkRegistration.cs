using UnityEngine;

/// <summary>
/// VK sign-up panel of the mobile loader (UIScreenLoader._vkRegit). The VK web view and VK itself
/// are not reached here: this keeps only the state the loader reads, whether the panel is open or
/// was cancelled and which page is shown; a VK code would come in through UIScreenLoader.VkCode.
/// </summary>
public class VkRegistration : MonoBehaviour
{
    bool _open;
    bool _cancelled;
    int _page;

    public void OpenVk()
    {
        _open = true;
        _cancelled = false;
        _page = 0;
    }

    public void Cancel()
    {
        _open = false;
        _cancelled = true;
    }

    public void NextPage()
    {
        if (_open)
            _page++;
    }

    public void PrevPage()
    {
        if (_open && _page > 0)
            _page--;
    }

    /// <summary>
    /// Reloading would fetch the current page again from VK; with VK not reached the page stays.
    /// </summary>
    public void Refresh()
    {
        Debug.Log("VkRegistration.Refresh: page " + _page + " (VK not reached)");
    }

    public bool IsVkCancel()
    {
        return _cancelled;
    }

    public bool IsVkOpen()
    {
        return _open;
    }
}
