/*
 * Wraps one Direct3D 9 device, created through SlimDX and shared by every instance through static
 * fields, and gives each instance its own swap chain, depth-stencil surface and view/projection
 * matrices for one WinForms control. The first InitializeDirectX9 call creates the device on a
 * hidden control with a 1x1 back buffer, and each call then builds a swap chain sized to the
 * caller's control. Render binds the instance's swap chain and matrices to the shared device. It
 * then draws the VisualElements either by clearing and redrawing a region, or over a back-buffer
 * snapshot limited to invalidated rectangles. A lost device is flagged during rendering and reset
 * on a later frame, which releases and rebuilds swap chains, vertex declarations, the font sprite
 * and client resources through the static events; Dispose by the last instance tears the shared
 * device down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SlimDX.Direct3D9;
using SlimDX;
using System.Runtime.Serialization;

namespace torneTec.Visualization.Instruments.XChart {
/// <summary>
/// This class contains all access methods for the direct x 9.0c API.
/// </summary>
[Serializable]
public class DirectXAccess : IDisposable, ISerializable
{
    #region Construction/Destruction

    /// <summary>
    /// Leaves all Direct3D objects unset; InitializeDirectX9 must be called with the target control
    /// before this instance has a swap chain to render into.
    /// </summary>
    public DirectXAccess ()
    {
    }


    /// <summary>
    /// Restores only the six invalidation and projection settings; the device, swap chain and
    /// invalidation list are not stored, so a deserialized instance still needs InitializeDirectX9.
    /// </summary>
    protected DirectXAccess (SerializationInfo info, StreamingContext context)
    {
        m_DeleteInvalidBackgroundOnly = info.GetBoolean("DeleteInvalidBackgroundOnly");
        m_PresentInvalidBackgroundOnly = info.GetBoolean("PresentInvalidBackgroundOnly");
        m_DrawIntersectionsObjectsOnly = info.GetBoolean("DrawIntersectionsObjectsOnly");
        m_UseAdvancedInvalidation = info.GetBoolean("UseAdvancedInvalidation");
        m_UseOrthogonalProjection = info.GetBoolean("UseOrthogonalProjection");
        m_ProjectionAngle = info.GetDouble("ProjectionAngle");
    }

    public void GetObjectData (SerializationInfo info, StreamingContext context)
    {
        // A version number of 1 is written beside the settings; the deserializing constructor
        // reads the settings by the same keys and does not read the version.
        info.AddValue("DirectXAccessVersion", 1, typeof (int));
        info.AddValue("DeleteInvalidBackgroundOnly", m_DeleteInvalidBackgroundOnly);
        info.AddValue("PresentInvalidBackgroundOnly", m_PresentInvalidBackgroundOnly);
        info.AddValue("DrawIntersectionsObjectsOnly", m_DrawIntersectionsObjectsOnly);
        info.AddValue("UseAdvancedInvalidation", m_UseAdvancedInvalidation);
        info.AddValue("UseOrthogonalProjection", m_UseOrthogonalProjection);
        info.AddValue("ProjectionAngle", m_ProjectionAngle);
    }
    #endregion //Construction/Destruction

    #region Properties and Events

    /// <summary>
    /// The Direct3D object is static, so every instance returns the same one, or null before the
    /// first InitializeDirectX9 and after the last Dispose.
    /// </summary>
    [Browsable(false)]
    public Direct3D DirectX9Instance {
        get {return m_DirectX9Instance;}
    }

    /// <summary>
    /// Shared device used by all instances; null until device creation succeeds and again after the
    /// last instance is disposed.
    /// </summary>
    [Browsable(false)]
    public Device Device {
        get {
            return m_Device;
        }
    }

    /// <summary>
    /// Static settings whose capability check runs before device creation and whose multisample
    /// type, quality and create flags feed the presentation parameters.
    /// </summary>
    public Device9Settings Device9Settings {
        get {
            return m_Device9Settings;
        }
    }

    public string UniqueName {
        get {return m_UniqueName;}
        set {m_UniqueName = value;}
    }
    
    /// <summary>
    /// Field of view in degrees, used only by the perspective branch of GetProjectionViewMatrix, so
    /// in orthogonal mode a change is stored but the matrices stay as they are until the mode
    /// switches.
    /// </summary>
    public double ProjectionAngle {
        get {return m_ProjectionAngle;}
        set { 
            if (m_ProjectionAngle != value) {
                m_ProjectionAngle = value;                
                if (!m_UseOrthogonalProjection) {
                    UpdateProjectionViewMatrix ();
                }
            }
        }
    }

    /// <summary>
    /// Any change recomputes this window's matrices, because the two modes place the eye at
    /// different distances and use different projection types.
    /// </summary>
    public bool UseOrthogonalProjection {
        get {return m_UseOrthogonalProjection;}
        set {
            if (m_UseOrthogonalProjection != value) {
                m_UseOrthogonalProjection = value;
                UpdateProjectionViewMatrix(); 
            }
        }
    }

    /// <summary>
    /// Rectangles to repaint with advanced invalidation; RenderWithAdvancedInvalidation draws
    /// nothing while it is empty and empties it after each attempt, and IsInsideInvalidateRegion
    /// tests against it.
    /// </summary>
    [Browsable(false)]
    public List<Rectangle> InvalidateList {
        get {return m_InvalidateList;}
        set {m_InvalidateList = value;}
    }

    public bool ShowReferenceBackgroundImage {
        get {return m_ShowReferenceBackgroundImage;} 
        set {m_ShowReferenceBackgroundImage = value;} 
    }

    /// <summary>
    /// Set by device creation, Reset and resizing; the advanced path takes a new snapshot when it
    /// is true and clears it afterwards.
    /// </summary>
    [Browsable (false)]
    public bool NewBackbufferSnapshotNecessary {
        get {return m_NewBackbufferSnapshotNecessary;} 
        set {m_NewBackbufferSnapshotNecessary = value;} 
    }

    /// <summary>
    /// Shared parameters of the device itself, kept at a 1x1 back buffer; swap chains take clones
    /// with the window size.
    /// </summary>
    [Browsable (false)] 
    public PresentParameters PresentParameters {
        get {return m_PresentParameters;}
    }

    public bool UseAdvancedInvalidation {
        get {return m_UseAdvancedInvalidation;}
        set {m_UseAdvancedInvalidation = value;}
    }

    /// <summary>
    /// Forwards to the shared font manager, which exists only after a device was created, so this
    /// accessor needs a successful InitializeDirectX9 first.
    /// </summary>
    public FontQuality FontQuality {
        get {return m_FontManager.FontQuality;}
        set {m_FontManager.FontQuality = value;}
    }

    [Browsable (false)]
    public Sprite FontSprite {
        get {return m_FontSprite;}
    }

    [Browsable (false)]
    public DirectXTextureManager TextureManager {
        get {return m_TextureManager;}
    }

    [Browsable (false)]
    public DirectXFontManager FontManager {
        get {return m_FontManager;}
    }

    /// <summary>
    /// The field is static, so the setting applies to the one shared device and so to every window;
    /// before the device exists it is only stored, and SetInitialRenderStates applies it at
    /// creation and after each Reset.
    /// </summary>
    public bool MultiSampleEnabled {
        get {return m_MultiSampleEnabled;}
        set {
            if (m_MultiSampleEnabled != value) {
                m_MultiSampleEnabled = value;
                if (m_Device != null) {
                    m_Device.SetRenderState(RenderState.MultisampleAntialias, m_MultiSampleEnabled);
                }
            }
        }
    }

    
    /// <summary>
    /// When true, the simple path hands the rectangle to VisualElements.Draw; otherwise it passes
    /// Rectangle.Empty.
    /// </summary>
    public bool DrawIntersectionsObjectsOnly {
        get {return m_DrawIntersectionsObjectsOnly;}
        set {m_DrawIntersectionsObjectsOnly = value;}
    }

    /// <summary>
    /// When true and the rectangle is not empty, the simple path presents only that rectangle to
    /// the window; otherwise the whole back buffer is presented.
    /// </summary>
    public bool PresentInvalidBackgroundOnly {
        get {return m_PresentInvalidBackgroundOnly;}
        set {m_PresentInvalidBackgroundOnly = value;}
    }

    /// <summary>
    /// When true and the rectangle is not empty, the simple path clears only that rectangle;
    /// otherwise the whole target is cleared, unless the reason is Draw_AddOnly.
    /// </summary>
    public bool DeleteInvalidBackgroundOnly {
        get {return m_DeleteInvalidBackgroundOnly;}
        set {m_DeleteInvalidBackgroundOnly = value;}
    }

    [Browsable (false)]
    public VertexDeclaration VertexDeclarationPositionColor {
        get {return m_VertexDeclarationPositionColor;}
    }

    [Browsable (false)]
    public VertexDeclaration VertexDeclarationPositionTexture {
        get {return m_VertexDeclarationPositionTexture;}
    }

    /// <summary>
    /// Byte stride of the position/texture declaration: a 12-byte Float3 position plus an 8-byte
    /// Float2 texture coordinate gives 20.
    /// </summary>
    [Browsable (false)]
    public static int SizeofTexturedVertex {
        get {return DirectXAccess.m_sSizeofTexturedVertex;}
    }

    /// <summary>
    /// Stride of the position/colour declaration: 12 bytes of position plus a 4-byte packed colour
    /// gives 16.
    /// </summary>
    [Browsable(false)]
    public static int SizeofColoredVertex {
        get { return (DirectXAccess.m_sSizeofColoredVertex);}
    }

    /// <summary>
    /// Stride of the position/texture/colour declaration: 12 + 8 + 4 = 24, with the colour starting
    /// at offset 20.
    /// </summary>
    [Browsable(false)]
    public static int SizeofColoredTexturedVertex
    {
        get { return (DirectXAccess.m_sSizeofColoredTexturedVertex); }
    }

    /// <summary>
    /// Raised after a device Reset with the reset device, once swap chains, vertex declarations and
    /// the sprite are rebuilt, so clients recreate what they released on OnDisposeDeviceResources.
    /// </summary>
    public static event OnRecreateDeviceResourcesDelegate OnRecreateDeviceResources;

    /// <summary>
    /// Raised before a device Reset and when the last instance is disposed, so clients release
    /// resources that depend on the device.
    /// </summary>
    public static event OnDisposeDeviceResourcesDelegate OnDisposeDeviceResources;

    #endregion //Properties

    #region Initialize and Dispose
    /// <summary>
    /// The device is created only while none exists, on a hidden Control kept in a static field
    /// rather than on the given control. Each call then adds a swap chain for the given control,
    /// and the method returns false only when device creation failed in this call.
    /// </summary>
    public bool InitializeDirectX9 (Control control)
    {
        //1. Initialize all Direct X 9 relevant data.
        //2. Create and Initialize the D3D Device of the Direct 9 Instance.
        bool success = true;
        if (m_Device == null) {
            if (m_DeviceWindow == null)
                m_DeviceWindow = new Control ();
            success = InitializeDirectX9Device (m_DeviceWindow);
        }
        // Checked again rather than using success, so a failed creation leaves this instance
        // without swap chain info and Render skips binding.
        if (m_Device != null) {            
            InitializeSwapChainInfo (control);
        }
        // The counter is shared and also counts calls whose device creation failed; Dispose
        // decrements it. For example, the third call yields the name "Instance: 3".
        m_NumberOfDirectXWindows++;
        m_UniqueName = "Instance: " + m_NumberOfDirectXWindows.ToString();
        return success;
    }

    /// <summary>
    /// Because the device is shared, every frame rebinds this window's matrices, back buffer and
    /// depth-stencil surface before drawing; without that, the frame would go to whichever window's
    /// targets were bound last.
    /// </summary>
    public void Render (VisualElements visualElements, Color backColor, Rectangle rect, UpdateReason updateReason)
    {
        if (m_SwapChainInfo != null) {
            m_Device.SetTransform(TransformState.View, m_SwapChainInfo.ViewMatrix);
            m_Device.SetTransform(TransformState.Projection, m_SwapChainInfo.ProjectionMatrix);
            m_Device.SetRenderTarget(0, m_SwapChainInfo.WindowBackBuffer);
            m_Device.DepthStencilSurface = m_SwapChainInfo.DepthStencilBuffer;
        }
        if (m_UseAdvancedInvalidation) {
            // Created lazily because UseAdvancedInvalidation can be switched on after
            // initialization; each window has its own renderer and snapshot.
            if (m_SurfaceRenderer == null) {
                m_SurfaceRenderer = new SurfaceRendererBackbuffer(this);
            }
            RenderWithAdvancedInvalidation(visualElements, backColor, rect, m_InvalidateList, updateReason);
        } else {
            RenderWithSimpleInvalidation(visualElements, backColor, rect, updateReason);
        }
    }

    /// <summary>
    /// Returns true as soon as one invalidate rectangle overlaps the element, and false for an
    /// empty list; Rectangle.Intersect yields Rectangle.Empty when there is no overlap.
    /// </summary>
    public bool IsInsideInvalidateRegion (Rectangle elementPosition)
    {
        bool ret = false;
        foreach (Rectangle rect in m_InvalidateList) {
            if (Rectangle.Intersect (rect, elementPosition) != Rectangle.Empty) {
                ret = true;
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Builds matrices that map client pixel coordinates onto the window. The eye sits over the
    /// centre of the client area looking down the z axis, and the up vector (0,-1,0) makes y grow
    /// toward the bottom of the window, as client coordinates do, while x grows to the right.
    /// </summary>
    public void GetProjectionViewMatrix (Control control, out Matrix view, out Matrix projection)
    {
        if (m_UseOrthogonalProjection) {

            // Centre of the pixel grid; for a 201x101 client area this gives (100, 50), the middle
            // of pixels 0..200 and 0..100.
            float centerWidth  = ((float)control.ClientRectangle.Width  - 1)/2;
            float centerHeight = ((float)control.ClientRectangle.Height - 1)/2;
    
            // Set the view matrix to view along the z-axis, with the x axis increasing
            // to the right and the y axis increasing upwards.
            Vector3 eye    = new Vector3 (centerWidth, centerHeight, 5);
            Vector3 target = new Vector3 (centerWidth, centerHeight, 0);
            Vector3 up     = new Vector3 (0.0f, -1.0f, 0.0f);
            // The orthographic width and height equal the client size, so one unit is one pixel at
            // any depth; the eye at z = 5 and the wide near/far range keep elements well in front
            // of or behind z = 0 inside the volume.
            view = Matrix.LookAtLH(eye, target, up);

            // Set the projection matrix so that coordinates map to "screen space".
            projection = Matrix.OrthoLH(control.ClientRectangle.Width, 
                control.ClientRectangle.Height, -10000.0f, 100000.0f);
        } else {
            // Distance at which the field of view spans exactly the client height, so the z = 0
            // plane shows one pixel per unit; with 45 degrees and a height of 100, h = 50 /
            // tan(22.5°) ≈ 50 / 0.414 ≈ 120.7.
            float h = control.ClientRectangle.Height/2.0f / (float) Math.Tan (m_ProjectionAngle/2.0*Math.PI/180.0);
            float centerWidth  = ((float)control.ClientRectangle.Width  - 1)/2;
            float centerHeight = ((float)control.ClientRectangle.Height - 1)/2;

            // Set the view matrix to view along the z-axis, with the x axis increasing
            // to the right and the y axis increasing upwards.
            Vector3 eye    = new Vector3 (centerWidth, centerHeight, h);
            Vector3 target = new Vector3 (centerWidth, centerHeight, 0);
            Vector3 up     = new Vector3 (0.0f, -1.0f, 0.0f);
            // The perspective uses the same angle in radians, with an aspect of
            // (width-1)/(height-1), and clips between 1 and 10000 units from the eye.
            view = Matrix.LookAtLH(eye, target, up);
                        
            // Set the projection matrix so that coordinates map to "screen space".
            projection = Matrix.PerspectiveFovLH ((float)(m_ProjectionAngle*Math.PI/180.0),  
                ((float)control.ClientRectangle.Width - 1)/ ((float)control.ClientRectangle.Height - 1),
                1.0f, 10000.0f);
        }
    }

    /// <summary>
    /// Does nothing without a device; otherwise this window's swap chain and depth-stencil surface
    /// are rebuilt at the new client size and the matrices are recomputed.
    /// </summary>
    public void ResizeRenderWindow (Control renderWindow)
    {
        if (m_Device == null)
            return;
        // Recreate backbuffer + depth/stencil only if window size changed.
        UpdateSwapChainInfo (renderWindow);
        // The snapshot is taken again at the new size of the window's back buffer.
        m_NewBackbufferSnapshotNecessary = true;
    }

    #endregion

    #region Private Member
    /// <summary>
    /// Renders the full scene between the surface renderer's Begin and End, passing Rectangle.Empty
    /// to VisualElements.Draw.
    /// </summary>
    private void CreateBackbufferSnapshot(VisualElements visualElements, Color backColor, Rectangle rect, UpdateReason updateReason)
    {
        m_SurfaceRenderer.Begin(backColor);
        visualElements.Draw (Rectangle.Empty, updateReason);
        m_SurfaceRenderer.End ();
    }

    /// <summary>
    /// Draws a frame in three layers: the surface renderer's content, then the invalidated
    /// rectangles cleared to the back colour, then the elements drawn clipped to those rectangles;
    /// the whole back buffer is then presented.
    /// </summary>
    private void RenderWithAdvancedInvalidation(VisualElements visualElements, Color backColor, Rectangle clipRect,
        List<Rectangle> invalidateRects, UpdateReason updateReason)
    {
        // With no invalidated rectangles, nothing is drawn or presented and the list stays as it
        // is.
        if (invalidateRects.Count <= 0)
            return;

        // A device lost in an earlier frame is reset only once TestCooperativeLevel reports
        // DeviceNotReset; until then the flag stays set and the next frame tests again.
        if (m_DeviceLost) {
            // Test the cooperative mode of the device
            if (m_Device.TestCooperativeLevel() == ResultCode.DeviceNotReset) {
                ResetDevive();
                m_DeviceLost = false;
            }
        }

        // The snapshot is taken before BeginScene, through the surface renderer's Begin/End, and
        // is retaken once after device creation, a Reset or a resize.
        if (m_NewBackbufferSnapshotNecessary) {
            CreateBackbufferSnapshot(visualElements, backColor, clipRect, updateReason);
            m_NewBackbufferSnapshotNecessary = false;
        }

        try {
            //Draw elements
            m_Device.BeginScene(); // the scene - any number of triangles
            //Only "add only" is allowed (e.g. Enable/UseMultiAxes, always OnPaintOverlay)
            //Note that copy current window buffer (for design time only) is only allowed by normal draw.
            m_SurfaceRenderer.Draw();
            //Clear areas
            Rectangle[] rects = invalidateRects.ToArray();
            // Clears colour and depth only inside the rectangles, so outside them whatever
            // m_SurfaceRenderer.Draw put there stays visible.
            m_Device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, backColor, 1.0f, 0, rects);
            // Clipping limits the redraw to the same rectangles, and the elements are drawn with
            // the reason System_AdvancedInvalidation instead of the caller's.
            DXClipping.SetClipRectangle(m_Device, rects);
            visualElements.Draw(clipRect, UpdateReason.System_AdvancedInvalidation);
            DXClipping.ResetClipRectangle(m_Device);
            if (m_ShowReferenceBackgroundImage) {//Only for tests for getting the background image in design time.
                m_SurfaceRenderer.DrawReferenceSurface(0.5);
            }
            m_Device.EndScene();
            // Presents the whole back buffer of this window's swap chain.
            m_SwapChainInfo.WindowSwapChain.Present(0);
        } catch (Direct3D9Exception ex) {
            // Only DeviceLost sets the flag; other Direct3D9 errors are caught and nothing more is
            // done for this frame.
            if (ex.ResultCode == ResultCode.DeviceLost) {
                m_DeviceLost = true;
            }
        }
        //Clear invalidation list
        if (m_InvalidateList.Count > 0) {
            // Emptied even after a caught error, so those rectangles are not retried on the next
            // frame.
            m_InvalidateList.Clear();
        }
    }
    /// <summary>
    /// Clears, draws and presents one frame, with three flags choosing whether the clear, the
    /// drawing and the present cover the given rectangle or the whole window.
    /// </summary>
    private void RenderWithSimpleInvalidation(VisualElements visualElements, Color backColor, Rectangle rect, UpdateReason updateReason)
    {
        if (m_Device == null)
            return;
        // Guards against re-entrant rendering, e.g. a paint raised while drawing; the flag is
        // reset after the draw, also when it failed with a Direct3D9Exception.
        if (m_RenderingRunning)
            return;

        m_RenderingRunning = true;
        if (m_DeviceLost) {
            // Test the cooperative mode of the device
            if (m_Device.TestCooperativeLevel() == ResultCode.DeviceNotReset) {
                ResetDevive();
                m_DeviceLost = false;
            }
        }

        try {
            // Draw_AddOnly skips the clear, so new content is drawn over what the back buffer
            // already holds.
            if (updateReason != UpdateReason.Draw_AddOnly) {
                //Clear draws always the complete or partially the window
                if (m_DeleteInvalidBackgroundOnly && !rect.IsEmpty) {
                    // Clear the area that has to be drawn
                    m_Device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, backColor, 1.0f, 0, rect);
                }
                else {
                    // Clear the whole window
                    m_Device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, backColor, 1.0f, 0);
                }
            }

            m_Device.BeginScene(); // the scene - any number of triangles
            if (m_DrawIntersectionsObjectsOnly) {
                visualElements.Draw(rect, updateReason);
            }
            else {
                visualElements.Draw(Rectangle.Empty, updateReason);
            }
            m_Device.EndScene();
            // Presenting only rect copies that area of the back buffer to the same area of the
            // render window; for example, rect (10,10,50,20) updates just that 50x20 block and
            // leaves the rest of the window showing the earlier frame.
            if (m_PresentInvalidBackgroundOnly && !rect.IsEmpty) {
                if (m_SwapChainInfo != null) {
                    m_SwapChainInfo.WindowSwapChain.Present(0, rect, rect, m_SwapChainInfo.RenderWindow.Handle);
                }
            } else {
                if (m_SwapChainInfo != null) {
                    m_SwapChainInfo.WindowSwapChain.Present(0);
                }
            }
        } catch (Direct3D9Exception ex) {
            // A lost device is reset on a later call; other Direct3D9 errors are caught and
            // ignored.
            if (ex.ResultCode == ResultCode.DeviceLost) {
                m_DeviceLost = true;
            }
        }
        m_RenderingRunning = false;
    }

    /// <summary>
    /// Creates this window's swap chain from a clone of the shared parameters, so setting the
    /// window size here leaves the device's 1x1 values unchanged for later Resets.
    /// </summary>
    private void InitializeSwapChainInfo (Control control)
    {
        m_SwapChainInfo = new DXSwapChainInfo();
        PresentParameters presentParams = m_PresentParameters.Clone();
        presentParams.BackBufferHeight = control.ClientRectangle.Height;
        presentParams.BackBufferWidth = control.ClientRectangle.Width;
        m_SwapChainInfo.WindowSwapChain = new SwapChain(m_Device, presentParams);
        m_SwapChainInfo.WindowBackBuffer = m_SwapChainInfo.WindowSwapChain.GetBackBuffer(0);
        // The depth-stencil surface takes the swap chain's size, format and multisample settings,
        // since Direct3D 9 needs the depth buffer to match the render target in size and
        // multisampling; the last argument asks for discard.
        m_SwapChainInfo.DepthStencilBuffer = Surface.CreateDepthStencil(m_Device, presentParams.BackBufferWidth, presentParams.BackBufferHeight, presentParams.AutoDepthStencilFormat,
                presentParams.Multisample, presentParams.MultisampleQuality, true);

        m_SwapChainInfo.RenderWindow = control;
        GetProjectionViewMatrix(control, out m_SwapChainInfo.ViewMatrix, out m_SwapChainInfo.ProjectionMatrix);
        // Registered in the shared list so that a device Reset releases and rebuilds this window's
        // surfaces along with all others.
        m_SwapChainInfos.Add(m_SwapChainInfo);        
    }

    /// <summary>
    /// Requires InitializeSwapChainInfo to have run for this instance. Releases the current back
    /// buffer, swap chain and depth-stencil surface, then builds new ones at the control's current
    /// client size and recomputes the matrices, whose centre depends on that size.
    /// </summary>
    private void UpdateSwapChainInfo (Control control)
    {
        //Dispose Swapchain
        if (m_SwapChainInfo.WindowBackBuffer != null) {
            m_SwapChainInfo.WindowBackBuffer.Dispose();
            m_SwapChainInfo.WindowBackBuffer = null;
        }
        if (m_SwapChainInfo.WindowSwapChain != null) {
            m_SwapChainInfo.WindowSwapChain.Dispose();
            m_SwapChainInfo.WindowSwapChain = null;
        }
        if (m_SwapChainInfo.DepthStencilBuffer != null) {
            m_SwapChainInfo.DepthStencilBuffer.Dispose();
            m_SwapChainInfo.WindowSwapChain = null;
        }
        //Create New Swapchain
        PresentParameters presentParams = m_PresentParameters.Clone();
        presentParams.BackBufferHeight = control.ClientRectangle.Height;
        presentParams.BackBufferWidth = control.ClientRectangle.Width;
        m_SwapChainInfo.WindowSwapChain = new SwapChain (m_Device, presentParams);
        m_SwapChainInfo.WindowBackBuffer = m_SwapChainInfo.WindowSwapChain.GetBackBuffer(0);
        m_SwapChainInfo.DepthStencilBuffer = Surface.CreateDepthStencil (m_Device, presentParams.BackBufferWidth, presentParams.BackBufferHeight, presentParams.AutoDepthStencilFormat,
            presentParams.Multisample, presentParams.MultisampleQuality, true);
        GetProjectionViewMatrix (control, out m_SwapChainInfo.ViewMatrix, out m_SwapChainInfo.ProjectionMatrix);
    }

    /// <summary>
    /// Recomputes only this window's matrices; before the window has a swap chain the settings
    /// are only kept, InitializeSwapChainInfo uses them.
    /// </summary>
    private void UpdateProjectionViewMatrix ()
    {
        if (m_SwapChainInfo != null)
            GetProjectionViewMatrix (m_SwapChainInfo.RenderWindow, out m_SwapChainInfo.ViewMatrix, out m_SwapChainInfo.ProjectionMatrix);
    }

    /// <summary>
    /// Creates the shared Direct3D object and device on the given control; any exception from
    /// device creation is caught, leaving m_Device null and the method returning false.
    /// </summary>
    private bool InitializeDirectX9Device (Control control)
    {
        bool directXSuccess = false;
        // Create Direct X 9.0c instance. All Direct X stuff are based on Direct3D instance. The Direct3D instance 
        // is always the start of any Direct X 9.0c application.
        m_DirectX9Instance = new Direct3D();

        //Check device capabilites        
        m_Device9Settings.CheckDeviceCapabilities (m_DirectX9Instance);

        // Initialize the presentation parameters (on XP you can only use windowed mode!)
        m_PresentParameters = new PresentParameters();
        // The device's own back buffer is 1x1, because rendering and presenting use the per-window
        // swap chains.
        m_PresentParameters.BackBufferFormat = Format.A8R8G8B8;
        m_PresentParameters.BackBufferCount  = 1;
        m_PresentParameters.BackBufferWidth  = m_sNoUsedDeviceBackbufferSize;
        m_PresentParameters.BackBufferHeight = m_sNoUsedDeviceBackbufferSize;
        // Multisample type and quality come from the capability check above, and every swap chain
        // and depth surface copies them.
        m_PresentParameters.Multisample = m_Device9Settings.MultiSampleType;
        m_PresentParameters.MultisampleQuality = m_Device9Settings.MultiSampleQualityLevel;
        m_PresentParameters.SwapEffect = SwapEffect.Discard; // Fastest.
        m_PresentParameters.EnableAutoDepthStencil = true;
        m_PresentParameters.AutoDepthStencilFormat = Format.D24S8;  // 24 bit depth, 8 bit stencil.
        m_PresentParameters.PresentationInterval = PresentInterval.Default; 
        m_PresentParameters.Windowed = true;                 // Must be always true.
        m_PresentParameters.DeviceWindowHandle = control.Handle; // The window handle that bound to the d3ddev instance.
        m_PresentParameters.PresentFlags = 0;
        

        // Create a Direct X 9.0c device based on the presentation parameters.
        // Note that d3ddev is bound to Direct3D instance d3d.
        try {
            // Adapter 0, hardware device, create flags from the capability check, and the hidden
            // control as the focus window.
            m_Device = new Device(m_DirectX9Instance,
                                  0, // The most suitable device
                                  DeviceType.Hardware, 
                                  control.Handle,
                                  m_Device9Settings.CreateFlags,
                                  m_PresentParameters); // Presentation parameters       
        } catch ( Exception )
        {
        }

        // Ok, it's time to set some necessary rendering states to the Direct X 9.0c diveice.
        if (m_Device != null) {
            directXSuccess = true;
            
            // Everything created below depends on the device, so it is built only after creation
            // succeeded.
            SetInitialRenderStates ();

            CreateVertexDeclaration();

            m_TextureManager = new DirectXTextureManager (this);
            m_FontManager = new DirectXFontManager (this);
            m_FontSprite = new Sprite ( m_Device);
            // The surface renderer is per instance; it is made here only if advanced invalidation
            // is already on, otherwise Render creates it when needed.
            if (m_UseAdvancedInvalidation) {
                m_SurfaceRenderer = new SurfaceRendererBackbuffer(this);
            }
            // Forces the first advanced frame to take a snapshot.
            m_NewBackbufferSnapshotNecessary = true;
        }
        return directXSuccess;
    }


    /// <summary>
    /// Applied at creation and again after each Reset, because Reset returns render states to their
    /// defaults.
    /// </summary>
    private void SetInitialRenderStates ()
    {
        // Direct X rendering states
        m_Device.SetRenderState<Cull>(RenderState.CullMode,Cull.None); // Always render both sides of a face
        m_Device.SetRenderState(RenderState.Lighting, false); // No lighting
        // Standard alpha blending: result = src * srcAlpha + dst * (1 - srcAlpha), so a source
        // alpha of 0.25 keeps 75% of what is already there.
        m_Device.SetRenderState(RenderState.AlphaBlendEnable, true); // Enable alpha blending
        m_Device.SetRenderState<Blend>(RenderState.SourceBlend, Blend.SourceAlpha);
        m_Device.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
        m_Device.SetRenderState(RenderState.MultisampleAntialias, m_MultiSampleEnabled);
    }

    /// <summary>
    /// Recovers the shared device: it releases what must go before Reset, resets with the 1x1
    /// parameters, restores render states and resources, and marks the snapshot as stale.
    /// </summary>
    private void ResetDevive() {
        m_PresentParameters.BackBufferWidth = m_sNoUsedDeviceBackbufferSize;
        m_PresentParameters.BackBufferHeight = m_sNoUsedDeviceBackbufferSize;
        // Direct3D 9 requires swap chains and other default-pool resources to be released before
        // Reset, so all windows' surfaces, the vertex declarations, the sprite and client
        // resources are released first.
        DisposeDeviceDependentResources(); //Release device dependent ressources (like textures and vertex buffers).
        m_Device.Reset(m_PresentParameters);
        SetInitialRenderStates();
        // Rebuilds swap chains for every registered window at its current size, then raises
        // OnRecreateDeviceResources.
        RecreateDeviceResources();
        NewBackbufferSnapshotNecessary = true;
        // Reset puts the device's own targets back, so the frame that resets binds this window's
        // again, as Render did before.
        m_Device.SetTransform(TransformState.View, m_SwapChainInfo.ViewMatrix);
        m_Device.SetTransform(TransformState.Projection, m_SwapChainInfo.ProjectionMatrix);
        m_Device.SetRenderTarget(0, m_SwapChainInfo.WindowBackBuffer);
        m_Device.DepthStencilSurface = m_SwapChainInfo.DepthStencilBuffer;
    }

    #endregion //Private Member

    #region ResourceManaging
    /// <summary>
    /// Decrements the shared window count first. While other instances remain, only this window's
    /// surfaces and renderer are released; the last instance also disposes the managers,
    /// device-dependent resources, the device, the hidden window and the Direct3D object. With two
    /// windows, the first Dispose leaves the count at 1 and the device alive; the second brings it
    /// to 0 and tears everything down.
    /// </summary>
    public void Dispose()
    {
        m_NumberOfDirectXWindows--;
        if (m_SurfaceRenderer != null) {
            m_SurfaceRenderer.Dispose();
            m_SurfaceRenderer = null;
        }
        if (m_NumberOfDirectXWindows > 0) {
            // Removed from the shared list before disposal, so a later Reset does not try to
            // rebuild this window's swap chain.
            m_SwapChainInfos.Remove(m_SwapChainInfo);
            if (m_SwapChainInfo.WindowBackBuffer != null) {
                m_SwapChainInfo.WindowBackBuffer.Dispose();
                m_SwapChainInfo.WindowBackBuffer = null;
            }
            if (m_SwapChainInfo.WindowSwapChain != null) {
                m_SwapChainInfo.WindowSwapChain.Dispose();
                m_SwapChainInfo.WindowSwapChain = null;
            }
            if (m_SwapChainInfo.DepthStencilBuffer != null) {
                m_SwapChainInfo.DepthStencilBuffer.Dispose();
                m_SwapChainInfo.WindowSwapChain = null;
            }
        } else {
            if (m_TextureManager != null) {
                m_TextureManager.Dispose ();
                m_TextureManager = null;
            }
            if (m_FontManager != null) {
                m_FontManager.Dispose ();
                m_FontManager = null;
            }
            // Runs while the device still exists, so the swap chains of the remaining list entries
            // and client resources are released through OnDisposeDeviceResources before the device
            // goes.
            DisposeDeviceDependentResources();
            m_SwapChainInfos.Clear();
            // Dispose the device
            if (m_Device != null) {
                m_Device.Dispose();
                m_Device = null;
            }
            if (m_DeviceWindow != null) {
                m_DeviceWindow.Dispose ();
                m_DeviceWindow = null;
            }
            if (m_DirectX9Instance != null) {
                m_DirectX9Instance.Dispose ();
                m_DirectX9Instance = null;
            }
        }
    }

    /// <summary>
    /// Releases every window's swap chain surfaces, the three vertex declarations, the sprite and
    /// then client resources; used before a Reset and by the last Dispose.
    /// </summary>
    private void DisposeDeviceDependentResources() {
        DisposeSwapChainInfos();
        DiposeVertexDeclaration ();
        if (m_FontSprite != null) {
            m_FontSprite.Dispose ();
            m_FontSprite = null;
        }
        // Releasing all resources which are managed by outside directx clients.
        if (OnDisposeDeviceResources != null) {
            OnDisposeDeviceResources();
        }
    }

    private void DiposeVertexDeclaration ()
    {
        if (m_VertexDeclarationPositionColor != null) {
            m_VertexDeclarationPositionColor.Dispose();
            m_VertexDeclarationPositionColor = null;
        }
        if (m_VertexDeclarationPositionTexture != null) {
            m_VertexDeclarationPositionTexture.Dispose();
            m_VertexDeclarationPositionTexture = null;
        }
        if (m_VertexDeclarationPositionColorTexture != null) {
            m_VertexDeclarationPositionColorTexture.Dispose();
            m_VertexDeclarationPositionColorTexture = null;
        }
    }
    
    /// <summary>
    /// Leaves the entries in the list with null surfaces, so RecreateSwapChainInfos can fill them
    /// again after a Reset.
    /// </summary>
    private void DisposeSwapChainInfos ()
    {
        foreach (DXSwapChainInfo sceneInfo in m_SwapChainInfos) {
            if (sceneInfo.DepthStencilBuffer != null) {
                sceneInfo.DepthStencilBuffer.Dispose();
                sceneInfo.DepthStencilBuffer = null;
            }
            if (sceneInfo.WindowBackBuffer != null) {
                sceneInfo.WindowBackBuffer.Dispose();
                sceneInfo.WindowBackBuffer = null;
            }
            if (sceneInfo.WindowSwapChain != null) {
                sceneInfo.WindowSwapChain.Dispose();
                sceneInfo.WindowSwapChain = null;
            }
        }
    }

    /// <summary>
    /// Recreates what DisposeDeviceDependentResources released, passing the device to clients only
    /// after the shared declarations, sprite and swap chains exist again.
    /// </summary>
    private void RecreateDeviceResources()
    {
        CreateVertexDeclaration();
        m_FontSprite = new Sprite (m_Device);
        RecreateSwapChainInfos ();
        // Recreate all resources which are managed by outside directx clients.
        if (OnRecreateDeviceResources != null) {
            OnRecreateDeviceResources (m_Device);
        }
    }

    /// <summary>
    /// Each window gets a swap chain at its control's client size at the time of the reset, so a
    /// window resized while the device was lost is rebuilt at its new size.
    /// </summary>
    private void RecreateSwapChainInfos () 
    {
        foreach (DXSwapChainInfo sceneInfo in m_SwapChainInfos) {
            PresentParameters presentParams = m_PresentParameters.Clone();
            presentParams.BackBufferHeight = sceneInfo.RenderWindow.ClientRectangle.Height;
            presentParams.BackBufferWidth = sceneInfo.RenderWindow.ClientRectangle.Width;
            sceneInfo.WindowSwapChain = new SwapChain (m_Device, presentParams);
            sceneInfo.WindowBackBuffer = sceneInfo.WindowSwapChain.GetBackBuffer(0);
            sceneInfo.DepthStencilBuffer = Surface.CreateDepthStencil (m_Device, presentParams.BackBufferWidth, presentParams.BackBufferHeight, presentParams.AutoDepthStencilFormat,
                presentParams.Multisample, presentParams.MultisampleQuality, true);
            GetProjectionViewMatrix (sceneInfo.RenderWindow, out sceneInfo.ViewMatrix, out sceneInfo.ProjectionMatrix);
        }
    }
    
    #endregion //ResourceManaging

    #region Vertex Declaration
    private void CreateVertexDeclaration ()
    {
        // Create declarations for use with x,y,z positioned, float4 color tagged vertices
        VertexElement[] velemCol = new VertexElement[]
				{ 
				    new VertexElement(0,  /*Positions*/  0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
				    new VertexElement(0,  /*Color*/      12, DeclarationType.Color,  DeclarationMethod.Default, DeclarationUsage.Color,    0),
					VertexElement.VertexDeclarationEnd 
				};
        // Position at offset 0 (12 bytes of Float3) and a packed 4-byte colour at offset 12,
        // matching SizeofColoredVertex = 16.
        m_VertexDeclarationPositionColor = new VertexDeclaration (m_Device, velemCol);
        // Create declarations for use with x,y,z positioned and float2 (u,v texture coordinate) tagged vertices
        VertexElement[] velemTex = new VertexElement[]
				{ 
				    new VertexElement(0, /*Position*/    0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position,           0),
				    new VertexElement(0, /*Texcoord1 u,v*/  12,  DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
					VertexElement.VertexDeclarationEnd 
				};
        // The texture coordinate follows the position at offset 12 and takes 8 bytes, giving the
        // 20-byte stride of SizeofTexturedVertex.
        m_VertexDeclarationPositionTexture = new VertexDeclaration (m_Device, velemTex);

        // Create declarations for use with x,y,z positioned and float2 (u,v texture coordinate) tagged vertices and float4 color values
        VertexElement[] velemColTex = new VertexElement[]
				{ 
				    new VertexElement(0, /*Position*/       0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position,           0),
				    new VertexElement(0, /*Texcoord1 u,v*/  12,  DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                    new VertexElement(0, /*Color*/      20, DeclarationType.Color,  DeclarationMethod.Default, DeclarationUsage.Color,    0),
					VertexElement.VertexDeclarationEnd 
				};
        // Colour after position and texture coordinate at offset 12 + 8 = 20, for a 24-byte
        // stride.
        m_VertexDeclarationPositionColorTexture = new VertexDeclaration(m_Device, velemColTex);

    }

    // It is not need to be set if VertexBuffer.SetStreamSource() was called before.
    public void SetVertexDeclarationPositionColor()
    {
        // Sets the declaration on the shared device, so it stays in effect for whatever is drawn
        // next in any window until another declaration is set.
        m_Device.VertexDeclaration = m_VertexDeclarationPositionColor;
    }

    // It is not need to be set if VertexBuffer.SetStreamSource() was called before.
    public void SetVertexDeclarationPositionTexture()
    {
        m_Device.VertexDeclaration = m_VertexDeclarationPositionTexture;
    }

    // It is not need to be set if VertexBuffer.SetStreamSource() was called before.
    public void SetVertexDeclarationPositionColorTexture()
    {
        m_Device.VertexDeclaration = m_VertexDeclarationPositionColorTexture;
    }

    #endregion //Vertex Declaration

    #region Private Fields
    /// <summary>
    /// Static fields are shared by every instance: one Direct3D object, one device and its
    /// presentation parameters.
    /// </summary>
    static Direct3D m_DirectX9Instance = null;
    static Device m_Device = null;
    static PresentParameters m_PresentParameters = null;

    static Device9Settings m_Device9Settings = new Device9Settings ();
    /// <summary>
    /// Set when rendering throws a Direct3D9Exception with DeviceLost; either render path then
    /// resets the device once TestCooperativeLevel reports DeviceNotReset.
    /// </summary>
    static bool m_DeviceLost = false;

    static VertexDeclaration m_VertexDeclarationPositionColor = null;
    static VertexDeclaration m_VertexDeclarationPositionTexture = null;
    static VertexDeclaration m_VertexDeclarationPositionColorTexture = null;

    /// <summary>
    /// Per-instance invalidation settings; these three, UseAdvancedInvalidation,
    /// UseOrthogonalProjection and ProjectionAngle are the ones serialized.
    /// </summary>
    private bool m_PresentInvalidBackgroundOnly = true;
    private bool m_DeleteInvalidBackgroundOnly = false;
    private bool m_DrawIntersectionsObjectsOnly = true;
    static int m_sSizeofColoredVertex = 16;
    static int m_sSizeofTexturedVertex = 20;
    static int m_sSizeofColoredTexturedVertex = 24;
    /// <summary>
    /// Width and height of the device's own back buffer, which is not rendered to.
    /// </summary>
    static int m_sNoUsedDeviceBackbufferSize = 1;

    /// <summary>
    /// The managers and the font sprite are shared by all instances and are released or rebuilt
    /// with the device.
    /// </summary>
    static DirectXTextureManager m_TextureManager = null;
    static DirectXFontManager m_FontManager = null;
    static Sprite m_FontSprite = null;
    /// <summary>
    /// Per instance, because each window keeps its own back-buffer snapshot.
    /// </summary>
    private SurfaceRendererBackbuffer m_SurfaceRenderer = null;
    private bool m_UseAdvancedInvalidation = false;
    private List<Rectangle> m_InvalidateList = new List<Rectangle>();
    private bool m_NewBackbufferSnapshotNecessary;
    private bool m_ShowReferenceBackgroundImage;
    /// <summary>
    /// New instances start orthogonal, with 45 degrees kept for perspective mode.
    /// </summary>
    private bool m_UseOrthogonalProjection = true;
    private double m_ProjectionAngle = 45;

    private static bool m_MultiSampleEnabled = false;

    private bool m_RenderingRunning = false;
    /// <summary>
    /// This instance's swap chain, surfaces, render window and matrices; null until
    /// InitializeDirectX9 finds a device.
    /// </summary>
    private DXSwapChainInfo m_SwapChainInfo;
    /// <summary>
    /// Swap chain info of every live instance, walked on device Reset to release and rebuild
    /// surfaces.
    /// </summary>
    static List<DXSwapChainInfo> m_SwapChainInfos = new List<DXSwapChainInfo>();
    private string m_UniqueName;
    /// <summary>
    /// Counts InitializeDirectX9 calls minus Dispose calls; reaching zero in Dispose releases the
    /// shared device.
    /// </summary>
    static int m_NumberOfDirectXWindows = 0;

    /// <summary>
    /// Hidden control the shared device is created on; disposed by the last instance.
    /// </summary>
    static Control m_DeviceWindow = null;
    #endregion //Private Fields
}
}
