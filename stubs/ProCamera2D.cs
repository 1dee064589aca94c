// Stand-in for ProCamera2D: camera targets and the pixel-perfect zoom.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2D : MonoBehaviour
    {
        public List<Transform> CameraTargets = new List<Transform>();
        public void AddCameraTarget(Transform target) => CameraTargets.Add(target);
    }

    public class ProCamera2DPixelPerfect : MonoBehaviour
    {
        public float PixelsPerUnit = 5;
        public float ViewportHeightInPixels = 48;

        /// <summary>Sizes the camera so that one unit covers PixelsPerUnit pixels.</summary>
        public void ResizeCameraToPixelPerfect() => GetComponent<Camera>().orthographicSize = ViewportHeightInPixels / 2 / PixelsPerUnit;
    }
}
