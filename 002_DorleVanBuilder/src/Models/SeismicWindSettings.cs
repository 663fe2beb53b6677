/*
 * Holds the seismic and wind load inputs as one bindable object, where each setter stores its
 * value and raises PropertyChanged so views stay in step. String choices are passed to
 * SeismicWindOptions.Normalize with a list of allowed values and a fallback. Numeric setters
 * return early when the value is unchanged. Setters that feed a derived value (SDS, SD1 and the
 * period-option flags) also raise a change for that derived name. The six seismic direction flags
 * can be read or written together as a SeismicDirectionSelection.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class SeismicWindSettings : INotifyPropertyChanged
{
    /// <summary>
    /// Starts empty, and unlike the other string choices its setter stores the value as given, with
    /// no normalizing.
    /// </summary>
    private string _seismicDesignCategory = "";
    private string _siteClass = "D";
    private double _seismicImportanceFactor = 1.0;
    private double _r = 5.0;
    private double _ss = 0.85;
    private double _s1 = 0.25;
    private string _seismicCode = "ASCE 7-16";
    private string _seismicDirection = "X Dir";
    private double _eccentricityRatio = 0.05;
    private bool _overwriteEccentricities = false;
    /// <summary>
    /// Defaults to Program Calculated, while the setter passes Approximate as its fallback; both
    /// values leave IsCtXEnabled true.
    /// </summary>
    private string _timePeriodOption = "Program Calculated";
    private string _ctXOption = "0.02, 0.75";
    private double _userDefinedPeriod = 0.0;
    private string _topStoryForSeismic = string.Empty;
    private string _bottomStoryForSeismic = string.Empty;
    private double _longPeriodTransitionPeriod = 8.0;
    private double _siteCoefficientFa = 1.0;
    private double _siteCoefficientFv = 1.0;
    private double _systemOverstrength = 3.0;
    private double _deflectionAmplification = 5.5;
    /// <summary>
    /// The six direction flags start from the new-project defaults in SeismicWindOptions, so
    /// changing those defaults changes every newly created settings object.
    /// </summary>
    private bool _seismicDirXDir = SeismicWindOptions.NewProjectSeismicDirectionSelection.XDir;
    private bool _seismicDirXDirPlusEcc = SeismicWindOptions.NewProjectSeismicDirectionSelection.XDirPlusEcc;
    private bool _seismicDirXDirMinusEcc = SeismicWindOptions.NewProjectSeismicDirectionSelection.XDirMinusEcc;
    private bool _seismicDirYDir = SeismicWindOptions.NewProjectSeismicDirectionSelection.YDir;
    private bool _seismicDirYDirPlusEcc = SeismicWindOptions.NewProjectSeismicDirectionSelection.YDirPlusEcc;
    private bool _seismicDirYDirMinusEcc = SeismicWindOptions.NewProjectSeismicDirectionSelection.YDirMinusEcc;
    private string _windExposureCategory = "C";
    private double _windImportanceFactor = 1.0;
    private double _topographicFactor = 1.0;
    private double _directionalityFactor = 0.85;
    private double _windSpeedMph = 85.0;
    private string _windCode = "ASCE 7-16";
    private double _groundElevationFactor = 1.0;
    private double _gustFactor = 0.85;
    private string _windTopStory = string.Empty;
    private string _windBottomStory = string.Empty;
    private double _basicWindSpeed = 0.0;
    private bool _includeParapet = false;
    private double _parapetHeightM = 0.0;
    
    public string SeismicDesignCategory
    {
        get => _seismicDesignCategory;
        set { _seismicDesignCategory = value; OnPropertyChanged(nameof(SeismicDesignCategory)); }
    }

    public string SiteClass
    {
        get => _siteClass;
        set
        {
            // Passes the SiteClasses list and D as the fallback argument to Normalize, then
            // notifies every time, even when the stored value did not change.
            _siteClass = SeismicWindOptions.Normalize(value, SeismicWindOptions.SiteClasses, "D");
            OnPropertyChanged(nameof(SiteClass));
        }
    }

    public double SeismicImportanceFactor
    {
        get => _seismicImportanceFactor;
        // The early return fires only when the difference is below double.Epsilon, the smallest
        // positive double, so in effect only an identical value skips the notification; NaN never
        // compares equal and always notifies. Every numeric setter in this class uses the same
        // check.
        set { if (Math.Abs(_seismicImportanceFactor - value) < double.Epsilon) return; _seismicImportanceFactor = value; OnPropertyChanged(nameof(SeismicImportanceFactor)); }
    }

    public double R
    {
        get => _r;
        set { if (Math.Abs(_r - value) < double.Epsilon) return; _r = value; OnPropertyChanged(nameof(R)); }
    }

    public double Ss
    {
        get => _ss;
        set
        {
            if (Math.Abs(_ss - value) < double.Epsilon) return;
            _ss = value;
            OnPropertyChanged(nameof(Ss));
            // SDS is computed from Fa and Ss, so a change here must also be announced under SDS,
            // or bound displays of it keep the old number.
            OnPropertyChanged(nameof(SDS));
        }
    }

    public double S1
    {
        get => _s1;
        set
        {
            if (Math.Abs(_s1 - value) < double.Epsilon) return;
            _s1 = value;
            OnPropertyChanged(nameof(S1));
            // SD1 reads S1, so it is re-announced here for the same reason SDS is re-announced
            // from Ss.
            OnPropertyChanged(nameof(SD1));
        }
    }

    /// <summary>
    /// Both values are recomputed by SeismicWindOptions on every read and nothing is cached. Only
    /// the extra notifications from Ss, S1, SiteCoefficientFa and SiteCoefficientFv tell bindings
    /// to re-read them.
    /// </summary>
    public double SDS => SeismicWindOptions.ComputeSds(_siteCoefficientFa, _ss);
    public double SD1 => SeismicWindOptions.ComputeSd1(_siteCoefficientFv, _s1);

    public string SeismicCode
    {
        get => _seismicCode;
        set
        {
            // Seismic and wind codes are both checked against the same AsceCodes list, with ASCE
            // 7-16 as the fallback argument.
            _seismicCode = SeismicWindOptions.Normalize(
                value,
                SeismicWindOptions.AsceCodes,
                "ASCE 7-16");
            OnPropertyChanged(nameof(SeismicCode));
        }
    }

    public string SeismicDirection
    {
        get => _seismicDirection;
        set
        {
            _seismicDirection = SeismicWindOptions.Normalize(
                value,
                SeismicWindOptions.SeismicDirections,
                "X Dir");
            OnPropertyChanged(nameof(SeismicDirection));
        }
    }

    public bool SeismicDirXDir
    {
        get => _seismicDirXDir;
        set { _seismicDirXDir = value; OnPropertyChanged(nameof(SeismicDirXDir)); }
    }

    public bool SeismicDirXDirPlusEcc
    {
        get => _seismicDirXDirPlusEcc;
        set { _seismicDirXDirPlusEcc = value; OnPropertyChanged(nameof(SeismicDirXDirPlusEcc)); }
    }

    public bool SeismicDirXDirMinusEcc
    {
        get => _seismicDirXDirMinusEcc;
        set { _seismicDirXDirMinusEcc = value; OnPropertyChanged(nameof(SeismicDirXDirMinusEcc)); }
    }

    public bool SeismicDirYDir
    {
        get => _seismicDirYDir;
        set { _seismicDirYDir = value; OnPropertyChanged(nameof(SeismicDirYDir)); }
    }

    public bool SeismicDirYDirPlusEcc
    {
        get => _seismicDirYDirPlusEcc;
        set { _seismicDirYDirPlusEcc = value; OnPropertyChanged(nameof(SeismicDirYDirPlusEcc)); }
    }

    public bool SeismicDirYDirMinusEcc
    {
        get => _seismicDirYDirMinusEcc;
        set { _seismicDirYDirMinusEcc = value; OnPropertyChanged(nameof(SeismicDirYDirMinusEcc)); }
    }

    /// <summary>
    /// Builds a new snapshot of the six flags on each read. Setting a single flag raises only that
    /// flag's name, not this property's, so holders of a snapshot must read it again.
    /// </summary>
    public SeismicWindOptions.SeismicDirectionSelection SeismicDirectionSelection
        => new SeismicWindOptions.SeismicDirectionSelection(
            _seismicDirXDir,
            _seismicDirXDirPlusEcc,
            _seismicDirXDirMinusEcc,
            _seismicDirYDir,
            _seismicDirYDirPlusEcc,
            _seismicDirYDirMinusEcc);

    /// <summary>
    /// Writes through the public setters, so six PropertyChanged events are raised in X-then-Y
    /// order, one per flag, even for flags whose value did not change.
    /// </summary>
    public void ApplySeismicDirectionSelection(SeismicWindOptions.SeismicDirectionSelection s)
    {
        SeismicDirXDir = s.XDir;
        SeismicDirXDirPlusEcc = s.XDirPlusEcc;
        SeismicDirXDirMinusEcc = s.XDirMinusEcc;
        SeismicDirYDir = s.YDir;
        SeismicDirYDirPlusEcc = s.YDirPlusEcc;
        SeismicDirYDirMinusEcc = s.YDirMinusEcc;
    }

    public double EccentricityRatio
    {
        get => _eccentricityRatio;
        set { if (Math.Abs(_eccentricityRatio - value) < double.Epsilon) return; _eccentricityRatio = value; OnPropertyChanged(nameof(EccentricityRatio)); }
    }

    public bool OverwriteEccentricities
    {
        get => _overwriteEccentricities;
        set { _overwriteEccentricities = value; OnPropertyChanged(nameof(OverwriteEccentricities)); }
    }

    public string TimePeriodOption
    {
        get => _timePeriodOption;
        set
        {
            _timePeriodOption = SeismicWindOptions.Normalize(
                value,
                SeismicWindOptions.TimePeriodOptions,
                "Approximate");
            OnPropertyChanged(nameof(TimePeriodOption));
            // Both enablement flags depend only on the period option, so they are re-announced
            // whenever the option is set.
            OnPropertyChanged(nameof(IsCtXEnabled));
            OnPropertyChanged(nameof(IsUserPeriodEnabled));
        }
    }

    public string CtXOption
    {
        get => _ctXOption;
        set
        {
            _ctXOption = SeismicWindOptions.Normalize(
                value,
                SeismicWindOptions.CtXOptions,
                "0.02, 0.75");
            OnPropertyChanged(nameof(CtXOption));
        }
    }

    public double UserDefinedPeriod
    {
        get => _userDefinedPeriod;
        set { if (Math.Abs(_userDefinedPeriod - value) < double.Epsilon) return; _userDefinedPeriod = value; OnPropertyChanged(nameof(UserDefinedPeriod)); }
    }

    public string TopStoryForSeismic
    {
        get => _topStoryForSeismic;
        // A null story name is stored as empty, so readers never see null here; the other three
        // story properties do the same.
        set { _topStoryForSeismic = value ?? string.Empty; OnPropertyChanged(nameof(TopStoryForSeismic)); }
    }

    public string BottomStoryForSeismic
    {
        get => _bottomStoryForSeismic;
        set { _bottomStoryForSeismic = value ?? string.Empty; OnPropertyChanged(nameof(BottomStoryForSeismic)); }
    }

    public double LongPeriodTransitionPeriod
    {
        get => _longPeriodTransitionPeriod;
        set { if (Math.Abs(_longPeriodTransitionPeriod - value) < double.Epsilon) return; _longPeriodTransitionPeriod = value; OnPropertyChanged(nameof(LongPeriodTransitionPeriod)); }
    }

    public double SiteCoefficientFa
    {
        get => _siteCoefficientFa;
        set
        {
            if (Math.Abs(_siteCoefficientFa - value) < double.Epsilon) return;
            _siteCoefficientFa = value;
            OnPropertyChanged(nameof(SiteCoefficientFa));
            // Fa feeds SDS, so SDS is re-announced alongside it.
            OnPropertyChanged(nameof(SDS));
        }
    }

    public double SiteCoefficientFv
    {
        get => _siteCoefficientFv;
        set
        {
            if (Math.Abs(_siteCoefficientFv - value) < double.Epsilon) return;
            _siteCoefficientFv = value;
            OnPropertyChanged(nameof(SiteCoefficientFv));
            OnPropertyChanged(nameof(SD1));
        }
    }

    public double SystemOverstrength
    {
        get => _systemOverstrength;
        set { if (Math.Abs(_systemOverstrength - value) < double.Epsilon) return; _systemOverstrength = value; OnPropertyChanged(nameof(SystemOverstrength)); }
    }

    public double DeflectionAmplification
    {
        get => _deflectionAmplification;
        set { if (Math.Abs(_deflectionAmplification - value) < double.Epsilon) return; _deflectionAmplification = value; OnPropertyChanged(nameof(DeflectionAmplification)); }
    }

    /// <summary>
    /// True for Approximate or Program Calculated, while User Defined enables IsUserPeriodEnabled
    /// instead. Any other stored text enables neither, because the comparison is exact and
    /// case-sensitive.
    /// </summary>
    public bool IsCtXEnabled => _timePeriodOption == "Approximate" || _timePeriodOption == "Program Calculated";
    public bool IsUserPeriodEnabled => _timePeriodOption == "User Defined";

    public double BasicWindSpeed
    {
        get => _basicWindSpeed;
        set { if (Math.Abs(_basicWindSpeed - value) < double.Epsilon) return; _basicWindSpeed = value; OnPropertyChanged(nameof(BasicWindSpeed)); }
    }

    public string WindExposureCategory
    {
        get => _windExposureCategory;
        set
        {
            _windExposureCategory = SeismicWindOptions.Normalize(
                value,
                SeismicWindOptions.WindExposureTypes,
                "C");
            OnPropertyChanged(nameof(WindExposureCategory));
        }
    }

    public double WindImportanceFactor
    {
        get => _windImportanceFactor;
        set { if (Math.Abs(_windImportanceFactor - value) < double.Epsilon) return; _windImportanceFactor = value; OnPropertyChanged(nameof(WindImportanceFactor)); }
    }

    public double TopographicFactor
    {
        get => _topographicFactor;
        set { if (Math.Abs(_topographicFactor - value) < double.Epsilon) return; _topographicFactor = value; OnPropertyChanged(nameof(TopographicFactor)); }
    }

    public double DirectionalityFactor
    {
        get => _directionalityFactor;
        set { if (Math.Abs(_directionalityFactor - value) < double.Epsilon) return; _directionalityFactor = value; OnPropertyChanged(nameof(DirectionalityFactor)); }
    }

    public double WindSpeedMph
    {
        get => _windSpeedMph;
        set { if (Math.Abs(_windSpeedMph - value) < double.Epsilon) return; _windSpeedMph = value; OnPropertyChanged(nameof(WindSpeedMph)); }
    }

    public string WindCode
    {
        get => _windCode;
        set
        {
            _windCode = SeismicWindOptions.Normalize(
                value,
                SeismicWindOptions.AsceCodes,
                "ASCE 7-16");
            OnPropertyChanged(nameof(WindCode));
        }
    }

    public double GroundElevationFactor
    {
        get => _groundElevationFactor;
        set { if (Math.Abs(_groundElevationFactor - value) < double.Epsilon) return; _groundElevationFactor = value; OnPropertyChanged(nameof(GroundElevationFactor)); }
    }

    public double GustFactor
    {
        get => _gustFactor;
        set { if (Math.Abs(_gustFactor - value) < double.Epsilon) return; _gustFactor = value; OnPropertyChanged(nameof(GustFactor)); }
    }

    public string WindTopStory
    {
        get => _windTopStory;
        set { _windTopStory = value ?? string.Empty; OnPropertyChanged(nameof(WindTopStory)); }
    }

    public string WindBottomStory
    {
        get => _windBottomStory;
        set { _windBottomStory = value ?? string.Empty; OnPropertyChanged(nameof(WindBottomStory)); }
    }

    public bool IncludeParapet
    {
        get => _includeParapet;
        set { _includeParapet = value; OnPropertyChanged(nameof(IncludeParapet)); }
    }

    public double ParapetHeightM
    {
        get => _parapetHeightM;
        set { if (Math.Abs(_parapetHeightM - value) < double.Epsilon) return; _parapetHeightM = value; OnPropertyChanged(nameof(ParapetHeightM)); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Every caller in this class passes the name explicitly with nameof, so the CallerMemberName
    /// default is not used here. A setter that notifies for a derived property must pass that
    /// property's name itself.
    /// </summary>
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
