/*
 * Builds an editor view for one stadium: the constructor keeps the engine service and the chosen
 * stadium, then loads that stadium's data once the XAML controls exist. Fields hold the stand list
 * and selection, capacity baselines with two re-entrancy flags, generator colours, 3D builder
 * specs and a yaw, pitch and distance camera rig. InitializePitchDropdowns fills four combo boxes
 * with labelled items whose Tag holds a byte code, and only while a box is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using FM26Studio.Models;
using FM26Studio.Services;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Polygon = System.Windows.Shapes.Polygon;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using MediaColor = System.Windows.Media.Color;
using MediaBrushes = System.Windows.Media.Brushes;

namespace FM26Studio.Views;

public partial class StadiumEditorView : UserControl
{
    private readonly GameEngineService _engine;
    private readonly StadiumSearchResultItem _stadium;
    private readonly List<StadiumStand> _standsList = new();
    private StadiumStand? _selectedStand = null;
    /// <summary>
    /// Left at 0 until assigned elsewhere in the class.
    /// </summary>
    private uint _editingStandOriginalCapacity;

    private uint _stadiumCapacityBaseline;
    private uint _seatingCapacityBaseline;
    private bool _isSyncingCapacity;
    private bool _isPopulatingPopup;

    // Parametric & Phase Generator States
    private bool _isRenderingGenerator = false;
    private Color _genPrimaryColor = Color.FromRgb(29, 78, 216);     // Blue
    private Color _genSecondaryColor = Color.FromRgb(220, 38, 38);   // Red
    /// <summary>
    /// -1 is outside any zero-based index, so it marks that no stand is selected.
    /// </summary>
    private int _activeBuildingStandIdx = -1;

    // 3D Builder Specifications storage
    private Stand3DBuilderSpec[] _stand3DSpecs;
    private int _selectedBuilderStandIdx = 0;

    // Interactive camera & model states
    private bool _isDragging3D = false;
    private Point _mouseDownPos3D;
    private Point _lastMousePos3D;
    private DispatcherTimer? _autoSpinTimer;
    /// <summary>
    /// Keyed by the Model3D object itself, giving each model an int stand index.
    /// </summary>
    private readonly Dictionary<Model3D, int> _modelToStandIndex = new();
    
    // Spherical camera rig parameters (yaw, pitch, distance)
    private double _camYawDeg = 32;
    private double _camPitchDeg = 34;
    private double _camDistance = 205;

    // Cached model materials shared across renders
    private static Material? _cachedPitchMaterial;
    private static Material? _cachedPlazaMaterial;

    public StadiumEditorView(GameEngineService engine, StadiumSearchResultItem stadium)
    {
        // Must run first, because the named controls it creates are needed by the load step below.
        InitializeComponent();
        _engine = engine;
        _stadium = stadium;

        // The engine and stadium fields are already set at this point, so the load can read them.
        LoadStadiumData();
    }

    /// <summary>
    /// The Count == 0 checks make repeat calls harmless, because a box that already has items is
    /// left as it is.
    /// </summary>
    private void InitializePitchDropdowns()
    {
        // Pitch State (Condition): Very Good(1), Good(3), Average(8), Poor(13), Very Poor(16)
        if (CbPitchState.Items.Count == 0)
        {
            // Tags are boxed bytes, so any reader must unbox them as byte. The codes 1, 3, 8, 13
            // and 16 are not contiguous, so an item's position cannot stand in for its code.
            CbPitchState.Items.Add(new ComboBoxItem { Content = "Very Good", Tag = (byte)1 });
            CbPitchState.Items.Add(new ComboBoxItem { Content = "Good", Tag = (byte)3 });
            CbPitchState.Items.Add(new ComboBoxItem { Content = "Average", Tag = (byte)8 });
            CbPitchState.Items.Add(new ComboBoxItem { Content = "Poor", Tag = (byte)13 });
            CbPitchState.Items.Add(new ComboBoxItem { Content = "Very Poor", Tag = (byte)16 });
        }

        // Pitch Type: Grass(0), Synthetic New Soft(1), Synthetic New Hard(2), Gravel/Clay/Sand(3),
        // Gravel(4), Clay(5), Sand(6), Mix(8)
        if (CbPitchType.Items.Count == 0)
        {
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Grass", Tag = (byte)0 });
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Synthetic (New Type - Soft)", Tag = (byte)1 });
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Synthetic (New Type - Hard)", Tag = (byte)2 });
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Gravel/Clay/Sand", Tag = (byte)3 });
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Gravel", Tag = (byte)4 });
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Clay", Tag = (byte)5 });
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Sand", Tag = (byte)6 });
            // The codes jump from 6 to 8, so no item carries 7.
            CbPitchType.Items.Add(new ComboBoxItem { Content = "Grass/Synthetic Mix", Tag = (byte)8 });
        }

        // Pitch Deterioration: Slow(1), Medium(2), Fast(3)
        if (CbPitchDeterioration.Items.Count == 0)
        {
            CbPitchDeterioration.Items.Add(new ComboBoxItem { Content = "Slow", Tag = (byte)1 });
            CbPitchDeterioration.Items.Add(new ComboBoxItem { Content = "Medium", Tag = (byte)2 });
            CbPitchDeterioration.Items.Add(new ComboBoxItem { Content = "Fast", Tag = (byte)3 });
        }

        // Stadium Environment
        if (CbStadiumEnvironment.Items.Count == 0)
        {
            // "Not Set" maps to 0 and the next item maps to 2, so no item carries 1.
            CbStadiumEnvironment.Items.Add(new ComboBoxItem { Content = "Not Set", Tag = (byte)0 });
            CbStadiumEnvironment.Items.Add(new ComboBoxItem { Content = "Basic", Tag = (byte)2 });
            CbStadiumEnvironment.Items.Add(new ComboBoxItem { Content = "Standard", Tag = (byte)3 });
            CbStadiumEnvironment.Items.Add(new ComboBoxItem { Content = "High End", Tag = (byte)4 });
            CbStadiumEnvironment.Items.Add(new ComboBoxItem { Content = "State of the Art", Tag = (byte)5 });
        }
    }
}
