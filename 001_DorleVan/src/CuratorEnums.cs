/*
 * Declares the actions that can be applied to an item and the statuses that can be assigned to it,
 * each numbered from zero.
 */
namespace DorleVan;

public enum CuratorAction
{
    None = 0,
    LoadFamily = 1,
    CreateMaterial = 2,
    DuplicateType = 3,
    CreateViewTemplate = 4,
    Rename = 5,
    Delete = 6,
    Skip = 7,
}

public enum CuratorStatus
{
    RequiredFound = 0,
    RequiredMissing = 1,
    NotRequired = 2,
    RenameCandidate = 3,
    DeleteCandidate = 4,
    CannotSafelyDelete = 5,
    ManualReview = 6,
}
