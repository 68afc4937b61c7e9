using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private Camera mainCamera;
    private List<int> pointersDown;
    private bool IsTouched => pointersDown != null && pointersDown.Count > 0;
    private readonly Vector2 CENTER_POINT = new Vector2(0.5f, 0.5f);
    private const int POINTS_BUFFER_SIZE = 1;
    private const int DDX_BUFFER_SIZE = 10;
    private Queue<Vector2> pointsBuffer;
    private Queue<float> ddXBuffer;
    private float dX;
    private float ddX;

    void Start()
    {
        mainCamera = Camera.main;
        PlayerController.Instance.IsTouched = () => IsTouched;
        PlayerController.Instance.GetTouchDX = () => dX;
        PlayerController.Instance.GetTouchDDX = () => ddX;
        pointsBuffer = new Queue<Vector2>(POINTS_BUFFER_SIZE);
        for (int i = 0; i < POINTS_BUFFER_SIZE; i++)
        {
            pointsBuffer.Enqueue(CENTER_POINT);
        }
        ddXBuffer = new Queue<float>(DDX_BUFFER_SIZE);
        for (int i = 0; i < DDX_BUFFER_SIZE; i++)
        {
            ddXBuffer.Enqueue(0f);
        }
        dX = 0f;
        ddX = 0f;
    }

    void Update()
    {
        var oldX = Mathf.Clamp(pointsBuffer.Average(p => p.x) * 2f - 1f, -1f, 1f);
        while (pointsBuffer.Count > 0) pointsBuffer.Dequeue();
        while (ddXBuffer.Count > DDX_BUFFER_SIZE - 1) ddXBuffer.Dequeue();
        if (IsTouched)
        {
            var newPoint = (Vector2)mainCamera.ScreenToViewportPoint(Input.mousePosition);
            pointsBuffer.Enqueue(newPoint);
        }
        else
        {
            pointsBuffer.Enqueue(CENTER_POINT);
        }
        dX = Mathf.Clamp(pointsBuffer.Average(p => p.x) * 2f - 1f, -1f, 1f);
        ddXBuffer.Enqueue(dX - oldX);
        ddX = ddXBuffer.Average();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (pointersDown == null)
        {
            pointersDown = new List<int>();
        }
        int pointerId = eventData.pointerId;
        if (!pointersDown.Contains(pointerId))
        {
            pointersDown.Add(pointerId);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointersDown?.Remove(eventData.pointerId);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
#if UNITY_EDITOR
            pointersDown?.Remove(eventData.pointerId);
#endif
    }
}
