/*
 * Guarantees a project identity before export. A new id is assigned when the view model has none,
 * and an existing project file that lacks an id gets the current one written into it. Load or save
 * failures are wrapped in ProjectIdentityPersistenceException, which records the file path and
 * whether reading or saving failed.
 */
using System;
using System.IO;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Services;

/// <summary>
/// Ensures the current project has an identity and that an existing project
/// file on disk records that identity.
/// </summary>
public static class ProjectIdentityService
{
    public static string EnsureProjectIdentity(BuilderViewModel viewModel)
    {
        if (string.IsNullOrWhiteSpace(viewModel.CurrentProjectId))
        {
            viewModel.AssignNewProjectId();
        }

        // When the project file exists but holds no identity, the current
        // identity is written back to it. Read or save failures are surfaced.
        var projectPath = viewModel.CurrentFilePath;
        // Without a path, or when the file is not on disk, the id exists only in memory.
        if (!string.IsNullOrEmpty(projectPath) && File.Exists(projectPath))
        {
            DorleVanBuilderProject persistedProject;
            try
            {
                persistedProject = ProjectService.LoadProject(projectPath);
            }
            catch (Exception ex)
            {
                throw new ProjectIdentityPersistenceException(projectPath, ex, couldNotRead: true);
            }

            // A non-blank id already in the file is kept untouched and is not compared with the
            // view model's.
            if (string.IsNullOrWhiteSpace(persistedProject.ProjectId))
            {
                persistedProject.ProjectId = viewModel.CurrentProjectId;
                try
                {
                    // SaveProject also stamps a new LastModifiedDate on the reloaded project
                    // before writing it.
                    ProjectService.SaveProject(persistedProject, projectPath);
                }
                catch (Exception ex)
                {
                    throw new ProjectIdentityPersistenceException(projectPath, ex, couldNotRead: false);
                }
            }
        }

        return viewModel.CurrentProjectId;
    }
}

public sealed class ProjectIdentityPersistenceException : Exception
{
    public string ProjectFilePath { get; }
    public bool CouldNotRead { get; }

    /// <summary>
    /// The message names the failed step, the path and the inner exception's message.
    /// </summary>
    public ProjectIdentityPersistenceException(
        string projectFilePath,
        Exception innerException,
        bool couldNotRead)
        : base(
            (couldNotRead
                ? "Could not read the current project file before exporting: "
                : "Could not save the current project's assigned identity before exporting: ")
            + projectFilePath
            + ". "
            + innerException.Message
            + " No export payload (including ProjectId) was emitted.",
            innerException)
    {
        ProjectFilePath = projectFilePath;
        CouldNotRead = couldNotRead;
    }
}
