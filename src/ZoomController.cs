/*
 * Drives the camera between a view that fits the whole desk and a close view of a given area, with
 * a lens effect that rises and falls along the way. CalculateBoundingRect sets a bounding rect
 * around every node and folder, and UpdateBoundingRect grows it. Each change recomputes the padded
 * zoomed-out rect, size and position. AnimateSearch always passes through that zoomed-out view
 * before closing in, so the bounds should be computed before the first animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ZoomController : MonoBehaviour
{
    private static ZoomController _instance;
    public static ZoomController Instance => _instance;

    private Camera camera;
    private Rect boundingRect;
    
    private float zoomedOutSize;
    private Vector3 zoomedOutPosition;

    [Range(0, 1)]
    [SerializeField] private float zoomOutPaddingPercent;

    [SerializeField] private float timeOut;
    
    [SerializeField] private float timeIn;

    [SerializeField] private Volume volume;
    
    private ChromaticAberration chromaticAberration;
    private PaniniProjection paniniProjection;
    
    private void Awake()
    {
        camera = Camera.main;
        // A second instance destroys its object, but still runs the profile lookups below within
        // this Awake call.
        if(_instance != null && _instance != this)
            Destroy(gameObject);
        else
            _instance = this;

        // The volume's profile must hold chromatic aberration and panini projection overrides,
        // because the animations write both.
        volume.profile.TryGet(out chromaticAberration);
        volume.profile.TryGet(out paniniProjection);
    }

    private Rect zoomedOutRect;
    
    public void ZoomOut()
    {
        AnimateSearch(zoomedOutRect.x, zoomedOutRect.y, zoomedOutRect.width, zoomedOutRect.height);
    }

    /// <summary>
    /// Orthographic size is half the visible height, so a rect fits by height unless it is wider
    /// than the camera's aspect, in which case it fits by width. For example, 20 by 5 at aspect
    /// 16:9 gives 20 / 3.56, about 5.63, instead of 2.5. The result is then clamped to the player's
    /// limits.
    /// </summary>
    public static float FindOrthographicSize(float sizeX, float sizeY, float cameraAspect)
    {
        var zoomedInSize = sizeY / 2;
        
        if (sizeX / sizeY > cameraAspect)
            zoomedInSize = sizeX / (2 * cameraAspect);

        zoomedInSize = Mathf.Clamp(zoomedInSize, Player.Instance.MinOrthographicSize, Player.Instance.MaxOrthographicSize);

        return zoomedInSize;
    } 

    public void AnimateSearch(float x, float y, float sizeX, float sizeY)
    {
        var zoomedInSize = FindOrthographicSize(sizeX, sizeY, camera.aspect);
        
        // The camera centres on the middle of the rect and keeps its own z.
        var zoomedInPosition = new Vector3(x + sizeX / 2, y + sizeY / 2, camera.transform.position.z);
        
        Debug.Log($"Zooming in on {zoomedInPosition} with size {zoomedInSize}");
        
        // First stage: move to the zoomed-out position and size over timeOut while the effects
        // rise from 0 to 1. Its completion starts the second stage.
        LeanTween.move(camera.gameObject, zoomedOutPosition, timeOut)
            .setEase(LeanTweenType.easeInOutCubic)
            .setOnComplete(() =>
            {
                LeanTween.move(camera.gameObject, zoomedInPosition, timeIn)
                    .setEase(LeanTweenType.easeInOutCubic)
                    .setOnComplete(() =>
                    {
                        // Folder detail is refreshed only after the camera reaches its final spot.
                        Player.Instance.UpdateFoldersLOD();
                    });
                // This tween starts from whatever size the camera has when the first stage ends.
                // The effects then fall back to 0 over timeIn.
                LeanTween.value(gameObject, camera.orthographicSize, zoomedInSize, timeIn)
                    .setEase(LeanTweenType.easeInOutQuad)
                    .setOnUpdate(value => { camera.orthographicSize = value; });
                LeanTween.value(gameObject, 1, 0, timeIn).setEase(LeanTweenType.easeInOutSine).setOnUpdate(value =>
                {
                    chromaticAberration.intensity.value = value;
                    paniniProjection.distance.value = value;
                });
            });
        LeanTween.value(gameObject, camera.orthographicSize, zoomedOutSize, timeOut)
            .setEase(LeanTweenType.easeInOutQuad)
            .setOnUpdate(value => { camera.orthographicSize = value; });

        LeanTween.value(gameObject, 0, 1, timeOut).setEase(LeanTweenType.easeInOutSine).setOnUpdate(value =>
        {
            chromaticAberration.intensity.value = value;
            paniniProjection.distance.value = value;
        });
    }

    public void CalculateBoundingRect(List<IO.Swagger.Model.Node> nodes, List<IO.Swagger.Model.Folder> folders)
    {
        // With nothing on the desk, the bounds fall back to a 1 by 1 square at the origin so the
        // zoom maths has a size to work with.
        if (nodes.Count + folders.Count == 0)
        {
            boundingRect = new Rect(0, 0, 1, 1);
            UpdateZoomedOutPositionAndSize();
            return;
        }
        float minX = float.PositiveInfinity;
        float minY = float.PositiveInfinity;
        float maxX = float.NegativeInfinity;
        float maxY = float.NegativeInfinity;
        foreach (var node in nodes)
        {
            // Each node counts as a 1 by 1 cell starting at its position.
            minX = Mathf.Min(minX, node.X.Value);
            minY = Mathf.Min(minY, node.Y.Value);
            maxX = Mathf.Max(maxX, node.X.Value + 1);
            maxY = Mathf.Max(maxY, node.Y.Value + 1);
        }

        foreach (var folder in folders)
        {
            // Each folder adds its full extent, from its position plus its size.
            float posX = folder.X.Value;
            float posY = folder.Y.Value;
            float folderSizeX = folder.SizeX.Value;
            float folderSizeY = folder.SizeY.Value;
            minX = Mathf.Min(minX, posX);
            minY = Mathf.Min(minY, posY);
            maxX = Mathf.Max(maxX, posX + folderSizeX);
            maxY = Mathf.Max(maxY, posY + folderSizeY);
        }

        boundingRect = Rect.MinMaxRect(minX, minY, maxX, maxY);
        UpdateZoomedOutPositionAndSize();

    }

    /// <summary>
    /// Only grows the bounds to include the given area. Nothing here shrinks them; only
    /// CalculateBoundingRect resets them.
    /// </summary>
    public void UpdateBoundingRect(float x, float y, float sizeX, float sizeY)
    {
        boundingRect.xMin = Mathf.Min(boundingRect.xMin, x);
        boundingRect.yMin = Mathf.Min(boundingRect.yMin, y);
        boundingRect.xMax = Mathf.Max(boundingRect.xMax, x + sizeX);
        boundingRect.yMax = Mathf.Max(boundingRect.yMax, y + sizeY);
        UpdateZoomedOutPositionAndSize();
    }
    
    private void UpdateZoomedOutPositionAndSize()
    {
        Debug.Log("Updated camera bounds to " + boundingRect);
        
        zoomedOutRect = new Rect(boundingRect);

        // Every side gets the same padding, a share of the longer side. For example, 10 by 4 with
        // 0.1 becomes 12 by 6.
        float padding = Mathf.Max(zoomedOutRect.width, zoomedOutRect.height) * zoomOutPaddingPercent;
        zoomedOutRect.xMin -= padding;
        zoomedOutRect.yMin -= padding;
        zoomedOutRect.xMax += padding;
        zoomedOutRect.yMax += padding;
        
        // The zoomed-out size is clamped like any other, so a desk larger than the player's
        // maximum size will not fit fully in view.
        zoomedOutSize = FindOrthographicSize(zoomedOutRect.width, zoomedOutRect.height, camera.aspect);

        var rectCenter = zoomedOutRect.center;
        zoomedOutPosition = new Vector3(rectCenter.x, rectCenter.y, camera.transform.position.z);
    }
}
