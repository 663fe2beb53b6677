using System;

namespace DorleVan;

/// <summary>
/// The add-in's user-facing texts that the windows name member by member (the keyed texts are in
/// <see cref="AppLocalization"/>). Static properties, so XAML can read them with x:Static.
/// </summary>
public static class AppStringCatalog
{
    // Settings
    public static string DesignCodeAci318 => "ACI 318";
    public static string DesignCodeEuroCode => "Eurocode 2";
    public static string DesignCodeBritishStandard => "BS 8110";
    public static string ThemeLightName => "Light";
    public static string ThemeDarkName => "Dark";
    public static string ThemeDarkGrayName => "Dark gray";
    public static string ConcreteCoverInvalid => "Each concrete cover must be a number greater than zero.";
    public static string Validation => "Validation";
    public static string SettingsSaved => "Settings saved.";
    public static string SettingsSaveFailed => "Settings could not be saved";
    public static string OpenProjectBeforeInstall => "Open a Revit project before installing the shared parameters.";
    public static string NoActiveProject => "No active project";
    public static string SharedParametersInstalled => "The DorleVan shared parameters are installed in this project.";
    public static string Success => "Success";
    public static string Error => "Error";

    // Account
    public static string AuthenticationTitle => "DorleVan account";
    public static string NoActiveSession => "You are not signed in.";
    public static string SignOutTitle => "Sign out";
    public static string SignOutPrompt => "Sign out of DorleVan on this computer?";
    public static string SignedOut => "You are signed out.";
    public static string TryAgain => "Try again";
    public static string LoginSignedOutNotice => "Your session has ended. Sign in again to continue.";
    public static string LoginEmptyCredentials => "Enter your email and PIN.";
    public static string LoginSignInFailureMessage => "Sign-in failed";
    public static string VersionCurrent => AppBuildInfo.Version;

    // Status lines
    public static string EtabsReady => "ETABS linked";
    public static string EtabsNotReady => "ETABS not linked";
    public static string ShowDownloads => "Open downloads";
    public static string InfoVersionPrefix => "DorleVan version ";
    public static string EtabsDetectTitle => "ETABS";
    public static string EtabsDetectNoVersions => "No installed ETABS version was found.";
    public static string EtabsChooseMessage => "Choose an ETABS version.";

    // Draw from Builder
    public static string DrawTitle() => "Connected to DorleVan Builder";
    public static string DrawWaitingForETABS() => "Waiting for DorleVan Builder…";
    public static string DrawConnectionFailed() => "Connection failed: ";
    public static string DrawImportStarted() => "Import started.";
    public static string DrawImportSucceeded() => "Import finished.";
    public static string DrawImportFailed() => "Import failed: ";
    public static string DrawImportComplete() => "Import complete.";
    public static string DrawImportReleased() => "The Builder project was released without drawing it.";
    public static string DrawUnknownError() => "unknown error";
    public static string DrawSummaryLevels() => "Levels: ";
    public static string DrawSummaryGrids() => "Grids: ";
    public static string DrawSummaryColumns() => "Columns: ";
    public static string DrawSummaryBeams() => "Beams: ";
    public static string DrawSummaryWalls() => "Walls: ";
    public static string DrawSummaryRetainingWalls() => "Retaining walls: ";
    public static string DrawSummarySlabs() => "Slabs: ";
    public static string DrawSummaryOpenings() => "Openings: ";
    public static string DrawSummaryFoundations() => "Foundations: ";
    public static string DrawSummaryCreatedSkipped() => " created, skipped: ";
    public static string DrawSummaryWarning() => "Warning: ";
    public static string DrawSummaryError() => "Error: ";
    public static string BuilderNotInstalled() => "No ETABS installation was found on this computer; drawing from DorleVan Builder needs it.";
    public static string ActivityBuilderTestRun() => "Builder connection test";
    public static string ActivityBuilderImport() => "Builder import";
    public static string ErrorCode() => "Error";
    public static string ErrorFormat(string code, Exception ex) => $"{code}: {ex.Message}";
}
