/*
 * Fills a UI Image and adds an inverse copy that covers the remaining part. On Start it clones its
 * own image into a child mask holding a flipped inverse image that fills from the opposite side.
 * Each write to FillValue clamps the value to 0..1, gives the two images complementary fill
 * amounts and slides the inverse along the fill axis. Fill starts a timed run from 0 that Update
 * advances until the value reaches 1 and the callback fires.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LabelFill : MonoBehaviour
{
    [Serializable]
    public enum FillDirection
    {
        TopToBottom,
        BottomToTop,
        RightToLeft,
        LeftToRight,
    }
    
    public FillDirection fillDirection;
    private Image m_thisImage;

    public Image ThisImage
    {
        get
        {
            if (m_thisImage == null)
            {
                m_thisImage = GetComponent<Image>();
            }

            return m_thisImage;
        }
    }

    private Image InverseImage { get; set; }
    
    private float m_fillValue;
    private float FillValue
    {
        get => m_fillValue;
        set
        {
            // Clamping lets Update detect the end by an exact comparison with 1.
            m_fillValue = Mathf.Clamp01(value);
            ThisImage.fillAmount = m_fillValue;
            
            if (InverseImage != null)
            {
                InverseImage.fillAmount = 1f - m_fillValue;

                switch (fillDirection)
                {
                    case FillDirection.TopToBottom:
                        // Fill 0 puts the inverse one height above center and fill 1 one height
                        // below.
                        InverseImage.transform.localPosition = (1f - 2f * m_fillValue) * Vector2.up * InverseImage.rectTransform.sizeDelta.y;
                        break;
                    case FillDirection.BottomToTop:
                        // One size of travel per half unit of fill: with height 100, fill 0 puts
                        // the inverse 100 below center, 0.5 at center and 1 at 100 above.
                        InverseImage.transform.localPosition = (2 * m_fillValue - 1) * Vector2.up * InverseImage.rectTransform.sizeDelta.y;
                        break;
                    case FillDirection.RightToLeft:
                        InverseImage.transform.localPosition = (1 - 2f * m_fillValue) * Vector2.right * InverseImage.rectTransform.sizeDelta.x;
                        break;
                    case FillDirection.LeftToRight:
                        InverseImage.transform.localPosition = (2 * m_fillValue - 1) * Vector2.right * InverseImage.rectTransform.sizeDelta.x;
                        break;
                }
            }
        }
    }

    void Awake()
    {
        ThisImage.type = Image.Type.Filled;
        // The inverse doesn't exist yet, so this only empties this image.
        FillValue = 0f;
    }

    void Start()
    {
        if (InverseImage == null)
        {
            CreateInverseImage();
            // Written again so the new inverse gets its fill and offset.
            FillValue = 0f;
        }
    }

    private void CreateInverseImage()
    {
        // MASK
        RectTransform mask = Instantiate(ThisImage.rectTransform, ThisImage.rectTransform);
        // The clone copies the whole object, including this LabelFill and its children. Removing
        // from the end keeps lower indices valid. Only exact types in saveTypes survive, so the
        // copied LabelFill goes and can't build a mask of its own.
        Component[] components = mask.GetComponents<Component>();
        List<Type> saveTypes = new List<Type>()
        {
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image)
        };
        for (int i = components.Length - 1; i >= 0; i--)
        {
            if (!saveTypes.Contains(components[i].GetType()))
            {
                DestroyImmediate(components[i]);
            }
        }

        DestroyImmediate(mask.GetComponent<LabelFill>());

        // Children such as labels go, so the mask holds only the image.
        for (int i = mask.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(mask.GetChild(i).gameObject);
        }

        mask.name = "Auto_Mask";
        // Stretched anchors with a zero sizeDelta make the mask cover exactly this image's rect.
        mask.anchorMin = Vector2.zero;
        mask.anchorMax = Vector2.one;
        mask.pivot = 0.5f * Vector2.one;
        mask.anchoredPosition = Vector2.zero;
        mask.sizeDelta = Vector2.zero;

        // INVERSE
        RectTransform inverse = Instantiate(mask, mask);
        inverse.name = "Auto_Inverse";
        // Centred and sized like this image, so the setter's offsets are measured from the mask's
        // centre.
        inverse.anchorMin = 0.5f * Vector2.one;
        inverse.anchorMax = 0.5f * Vector2.one;
        inverse.pivot = 0.5f * Vector2.one;
        inverse.anchoredPosition = Vector2.zero;
        inverse.sizeDelta = ThisImage.rectTransform.sizeDelta;

        // Without a sprite the mask clips to a plain rectangle, and showMaskGraphic false keeps
        // that rectangle from being drawn.
        mask.GetComponent<Image>().sprite = null;
        mask.gameObject.AddComponent<Mask>().showMaskGraphic = false;
        InverseImage = inverse.GetComponent<Image>();

        // Fill method and origin are set only here. Each case fills the inverse from the opposite
        // origin and turns it 180 degrees, about X for vertical fills and about Y for horizontal
        // ones.
        switch (fillDirection)
        {
            default:
                break;
            case FillDirection.TopToBottom:
                ThisImage.fillMethod = Image.FillMethod.Vertical;
                ThisImage.fillOrigin = (int)Image.OriginVertical.Top;
                InverseImage.fillMethod = Image.FillMethod.Vertical;
                InverseImage.fillOrigin = (int)Image.OriginVertical.Bottom;
                InverseImage.transform.localEulerAngles = new Vector3(180, 0, 0);
                break;
            case FillDirection.BottomToTop:
                ThisImage.fillMethod = Image.FillMethod.Vertical;
                ThisImage.fillOrigin = (int)Image.OriginVertical.Bottom;
                InverseImage.fillMethod = Image.FillMethod.Vertical;
                InverseImage.fillOrigin = (int)Image.OriginVertical.Top;
                InverseImage.transform.localEulerAngles = new Vector3(180, 0, 0);
                break;
            case FillDirection.RightToLeft:
                ThisImage.fillMethod = Image.FillMethod.Horizontal;
                ThisImage.fillOrigin = (int)Image.OriginHorizontal.Right;
                InverseImage.fillMethod = Image.FillMethod.Horizontal;
                InverseImage.fillOrigin = (int)Image.OriginHorizontal.Left;
                InverseImage.transform.localEulerAngles = new Vector3(0, 180, 0);
                break;
            case FillDirection.LeftToRight:
                ThisImage.fillMethod = Image.FillMethod.Horizontal;
                ThisImage.fillOrigin = (int)Image.OriginHorizontal.Left;
                InverseImage.fillMethod = Image.FillMethod.Horizontal;
                InverseImage.fillOrigin = (int)Image.OriginHorizontal.Right;
                InverseImage.transform.localEulerAngles = new Vector3(0, 180, 0);
                break;
        }
    }
    
    private static LabelFill mutex;
    private float fillDuration;
    private System.Action OnCompleteCallback;

    void Update()
    {
        if (fillDuration > 0)
        {
            // A 2 second fill at 60 frames per second gains about 0.0083 a frame and ends after
            // about 120 frames.
            FillValue += Time.deltaTime / fillDuration;
            if (FillValue == 1)
            {
                // A zero duration marks the run idle, so the callback fires once.
                fillDuration = 0;
                OnCompleteCallback?.Invoke();
            }
        }
    }

    public void Fill(float duration, Action OnComplete)
    {
        FillValue = 0;
        // The 0.001 floor keeps the division positive, so a zero or negative duration ends almost
        // at once. Calling again restarts from 0 and replaces the callback.
        fillDuration = Mathf.Max(0.001f, duration);
        OnCompleteCallback = OnComplete;
    }
}
