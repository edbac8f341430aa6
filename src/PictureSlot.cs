using UnityEngine;

/// <summary>
/// One gallery picture in the lobby's gallery list: locked until reading opens it, and a tap on an
/// opened one asks the gallery to show it full screen, with a progress mark while it loads.
/// </summary>
public class PictureSlot : MonoBehaviour
{
    public delegate void OnButtonClick(PictureSlot slot, GalleryData galleryData);

    [SerializeField]
    private GameObject lockObj;
    [SerializeField]
    private GameObject progressObj;

    public OnButtonClick onClick;

    private GalleryData galleryData;
    private bool isOpen = false;

    public void SetData(GalleryData galleryData, bool isOpen)
    {
        this.galleryData = galleryData;
        this.isOpen = isOpen;

        gameObject.SetActive(true);
        lockObj.SetActive(!isOpen);
        progressObj.SetActive(false);
    }

    public void ShowProgress(bool show)
    {
        progressObj.SetActive(show);
    }

    public void OnSlotClick()
    {
        if (isOpen)
        {
            onClick?.Invoke(this, galleryData);
        }
    }
}
