/*
 * Records a camera's view frame by frame into numbered PNG files. Start renders into an off-screen
 * texture and creates a fresh output folder. A key press in Update toggles capture mode, which
 * fixes game time per frame and syncs physics steps and any animation. While capturing, each
 * Update renders the camera by hand, copies the pixels into a texture and writes one PNG.
 */
using UnityEngine;
using System.IO;

public class TBFrameCapture : MonoBehaviour {
    // attach this to an object with a camera
    // press the CaptureStartKey to start capturing frame by frame to a CaptureFolderName within a CaptureRootFolder folder
    // created at startup
    // frames are named after the CaptureShotNames

    public RenderTextureFormat CaptureTextureFormat;
    private RenderTexture rt;
    private Texture2D PNGimage;
    private bool capturing;
    
    private Camera MyCamera;

    private string realFolder;
    private int captures;

    private float saveFixedDeltaTime;

    public int CaptureWidth = 1280;
    public int CaptureHeight = 720;
    public int CaptureFramerate = 30;

    public int CapturePhysicsPrecisionMultiplier = 1;

    public KeyCode CaptureStartKey = KeyCode.C;
    public string CaptureShotNames = "shot";
    public string CaptureFolderNames = "TBcap";
    public string CaptureRootFolder = "C:/";
    public bool SyncAnimationToCapture = true;

	void Start () {
        // Frames are captured at this fixed size whatever the screen size is, with a 24-bit depth
        // buffer.
        rt = new RenderTexture(CaptureWidth, CaptureHeight, 24, CaptureTextureFormat);
        rt.Create();
        PNGimage = new Texture2D(rt.width, rt.height);

        this.MyCamera = this.camera;

        if (this.MyCamera == null) 
        {
            Debug.LogWarning("no camera on TB Frame Capture, no capturing will occur");
        } else {
            this.MyCamera.targetTexture = rt;
            // The camera is disabled so it draws only when Update calls Render, not in the normal
            // render loop.
            this.MyCamera.enabled = false;
        }

        this.realFolder = CaptureFolderNames;

        int folderAttempts = 0;
        string transFolder = CaptureRootFolder.Replace("\\","/"); //bet you never thought that'd come in handy..
        if (!transFolder.EndsWith("/")) transFolder += "/";

        // Tries the bare folder name first, then appends 0, 1, and so on; with TBcap and TBcap0
        // present, TBcap1 is created.
        while (Directory.Exists(transFolder + this.realFolder))
        {
            print(this.realFolder);
            this.realFolder = CaptureFolderNames + folderAttempts.ToString();
            folderAttempts++;
        }
        Directory.CreateDirectory(transFolder + this.realFolder);

        this.realFolder = transFolder + this.realFolder;

        print ("created " + this.realFolder);
	}

	void Update () {
        if (Input.GetKeyDown(this.CaptureStartKey))
        {
            if (this.capturing)
            {
                // A capture framerate of 0 returns game time to real time.
                Time.captureFramerate = 0;
                Time.fixedDeltaTime = saveFixedDeltaTime;
                captures = 0;
                this.capturing = false;
                if (this.SyncAnimationToCapture && (bool)this.animation)
                {
                    this.animation.Stop();
                    this.animation.Rewind();
                }
            } else {
                Time.captureFramerate = this.CaptureFramerate;
                // Saved before it is overwritten on the next line so stopping can restore it.
                saveFixedDeltaTime = Time.fixedDeltaTime;

                Time.fixedDeltaTime = 1f / CaptureFramerate;
                    
                // The count restarts at 0 each session, so a second session in the same run writes
                // over the first session's files.
                captures = 0;
                this.capturing = true;
                if (this.SyncAnimationToCapture && (bool)this.animation)
                {
                    this.animation.Rewind();
                    this.animation.Play();
                }
            }
        }

        if (capturing && this.MyCamera != null)
        {
            // ReadPixels reads from the active render texture, so rt is made active and the
            // previous one is put back afterwards.
            RenderTexture activeRenderTexture = RenderTexture.active;
            RenderTexture.active = rt;

            this.MyCamera.Render();

            PNGimage.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            RenderTexture.active = activeRenderTexture;

            byte[] bytes = PNGimage.EncodeToPNG();
            // Gives paths like realFolder/shot0.png, shot1.png, and so on.
            File.WriteAllBytes(this.realFolder + '/' + this.CaptureShotNames + captures.ToString() + ".png", bytes);
            captures += 1;
        }
	}
}
