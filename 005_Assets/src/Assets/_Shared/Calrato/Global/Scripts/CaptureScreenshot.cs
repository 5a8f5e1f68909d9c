using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Diagnostics;

/// <summary>
/// This class is used to capture a screenshot of current screen.
/// By default the captured screen area is 1 to 1 in size of the screen. For higher resolutions a different Rect must be setted.
/// So an override of ScreenArea property must be made before take the screenshot.
/// </summary>
public class CaptureScreenshot : MonoBehaviour
{
    //Variables
    bool _rectangleSet = false;
    [SerializeField] private Rect _rectangle;
    [SerializeField] private Texture2D _screenshot;

    /// <summary>
    /// Property that holds information about screen Width and Height.
    /// </summary>
    public virtual Rect ScreenArea
    {
        get
        {
            // The first read fixes the area to the screen size at that moment; later resolution
            // changes are not picked up.
            if (!_rectangleSet)
            {
                _rectangle = new Rect(0, 0, Screen.width, Screen.height);
                _rectangleSet = true;
            }
            return _rectangle;
        }

        // Setting any value, even an empty rect, stops the full-screen default from ever applying.
        set
        {
            _rectangleSet = true;
            _rectangle = value;
        }
    }

    public Texture2D Screenshot
    {
        get => _screenshot;
    }


    /// <summary>
    /// Method to save a Screenshot object to an image file using PNG format
    /// </summary>
    /// <param name="filePath">Path where the screenshot will be stored</param>
    /// <returns>Returns if the screenshot can be stored</returns>
    public bool Save(FileInfo filePath)
    {
        if (_screenshot == null)
        {
            //Error msg
            UnityEngine.Debug.LogError("Can't save screenshot. Screenshot is null.");
            return false;
        }
        
        // Encoded before Destroy, since Save consumes the screenshot whether or not the write
        // below succeeds.
        byte[] data = _screenshot.EncodeToPNG();
        
        //destroy screenshot
        Destroy(_screenshot);
        
        if(System.IO.File.Exists(filePath.FullName))
        {
            // A delete failure aborts the save and leaves the old file in place.
            try
            {
                System.IO.File.Delete(filePath.FullName);
            }
            catch(System.Exception ex)
            {
                //Error msg
                UnityEngine.Debug.LogError("Error while saving screenshot. " +  ex.ToString());
                
                return false;

            }
           
        }

        // Write errors are logged and reported as false rather than thrown.
        try
        {
            System.IO.File.WriteAllBytes(filePath.FullName, data);
        }
        catch(System.Exception e)
        {
            //Error msg
            UnityEngine.Debug.LogError("Error while saving screenshot. " + e.ToString());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Take a time snapshot of the scene. This function does not render the camera, it captures the image from the last rendered frame.
    /// </summary>
    /// <returns>Returns Screenshot object</returns>
    public Texture2D TakeScreenshot()
    {

        // Reads whatever is in the active render target, i.e. the last rendered frame. The size is
        // truncated to whole pixels, e.g. a width of 1080.6 gives 1080.
        var timer = new System.Diagnostics.Stopwatch();

        timer.Start();

        // create a texture to pass to encoding
        _screenshot = new Texture2D((int)ScreenArea.width, (int)ScreenArea.height, TextureFormat.RGB24, false);

        // put buffer into texture
        _screenshot.ReadPixels(ScreenArea, 0, 0);
        // Apply uploads the pixels read above so the texture can be drawn or encoded.
        _screenshot.Apply();

        timer.Stop();

        UnityEngine.Debug.Log("TakeScreenshot() took: " + timer.ElapsedMilliseconds + " ms.");

        return _screenshot;
    }

    /// <summary>
    /// Render a camera and take a time snapshot of that render.
    /// </summary>
    /// <param name="camera">Target camera to render</param>
    /// <returns>Returns Screenshot object</returns>
    public Texture2D TakeScreenshot(Camera camera)
    {
        // Renders the camera now so the read below sees this frame rather than the previous one.
        camera.Render();
        return TakeScreenshot();
    }

    /// <summary>
    /// Render cameras and take a time snapshot of that render.
    /// </summary>
    /// <param name="cameras">Target list of cameras to render</param>
    /// <returns>Returns Screenshot object</returns>
    public Texture2D TakeScreenshot(List<Camera> cameras)
    {
        // Uses ScreenArea, so the full screen unless an area was set.
        return TakeScreenshot(cameras, ScreenArea);
    }

    /// <summary>
    /// Static method that renders and takes a screenshot of target cameras using a viewport in the target rect specified. 
    /// </summary>
    /// <param name="cameras">Target list of cameras to render</param>
    /// <param name="rect">Target viewport rect to capture from</param>
    /// <returns>Returns Screenshot object</returns>
    public static Texture2D TakeScreenshot(List<Camera> cameras, Rect rect)
    {
        // rect is read from a screen-sized temporary target, so it is expected to lie within
        // Screen.width by Screen.height. The caller owns the returned texture, which is not stored
        // in Screenshot.
        var timer = new System.Diagnostics.Stopwatch();

        timer.Start();
        //Create a temporal texture
        RenderTexture tmpRT = RenderTexture.GetTemporary(UnityEngine.Screen.width, UnityEngine.Screen.height, 24);

        // create a texture to pass to encoding
        Texture2D ssTexture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);

        // Made active before rendering so ReadPixels below reads from tmpRT, not the screen.
        RenderTexture.active = tmpRT;

        //Render cameras
        foreach (var camera in cameras)
        {
            // All cameras draw into the same target in list order, so later cameras draw over
            // earlier ones as their clear settings allow.
            camera.targetTexture = tmpRT;
            camera.Render();

            // Reset so each camera renders to the screen again afterwards.
            camera.targetTexture = null;
        }

        Rect ssRect = new Rect(rect.x, rect.y, rect.width, rect.height);

        // put buffer into texture
        ssTexture.ReadPixels(ssRect, 0, 0);
        ssTexture.Apply();

        // Deactivated before release so no active render target points to a returned texture.
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(tmpRT);

        timer.Stop();

        return ssTexture;
    }
}
