/*
 * Turns a bridge request into a project package response, working against the supplied view model
 * on the caller's thread. HandleRequest checks the request fields in order and dispatches by type;
 * GetCurrentProjectPackage is the only recognised type, and any other type gets an error that
 * echoes the request id. The package path refreshes the model, ensures a project id, builds the
 * export, applies refusal rules and minimum-content checks, then serializes the model and reports
 * counts per category. Any exception inside the package path becomes an error response instead of
 * escaping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Services.BuilderBridge;

public static class BuilderBridgeRequestHandler
{
    public static BuilderBridgeResponse HandleRequest(BuilderBridgeRequest request, BuilderViewModel bvm)
    {
        if (request == null)
            return ErrorResponse(string.Empty, "Request is null.");

        // An empty RequestId cannot be echoed, so this failure and the one above report an empty
        // id. Every later failure echoes the caller's id.
        if (string.IsNullOrWhiteSpace(request.RequestId))
            return ErrorResponse(string.Empty, "RequestId is empty.");

        if (string.IsNullOrWhiteSpace(request.RequestType))
            return ErrorResponse(request.RequestId, "RequestType is empty.");

        if (bvm == null)
            return ErrorResponse(request.RequestId, "BuilderViewModel is null — no active project.");

        // The type is matched case-insensitively, so "getcurrentprojectpackage" also selects the
        // package handler.
        if (string.Equals(request.RequestType, "GetCurrentProjectPackage",
                StringComparison.OrdinalIgnoreCase))
        {
            return HandleGetCurrentProjectPackage(request, bvm);
        }

        return ErrorResponse(request.RequestId,
            $"Unsupported request type: {request.RequestType}");
    }

    // ── GetCurrentProjectPackage ─────────────────────────────────

    private static BuilderBridgeResponse HandleGetCurrentProjectPackage(
        BuilderBridgeRequest request, BuilderViewModel bvm)
    {
        var warnings = new List<string>();

        try
        {
            // Refresh transient model data before exporting.
            bvm.PrepareCurrentProjectPackageExport();

            // The id must exist before BuildExport runs, because BuildExport takes it as input.
            // The same id is returned in ProjectId.
            string projectId = ProjectIdentityService.EnsureProjectIdentity(bvm);

            var buildResult = BuilderProjectPackageProvider.BuildExport(bvm, projectId);
            warnings.AddRange(buildResult.Warnings);

            var model = buildResult.Model;

            // Refusal rules run before the level and grid checks, so their message takes
            // precedence when several problems exist.
            string? validationError = FoundationRefusalRules.ExportRefusalMessage(model);
            if (validationError != null)
                return ErrorResponse(request.RequestId, validationError);

            if (model.Levels.Count == 0)
                return ErrorResponse(request.RequestId,
                    "Cannot build current project package: no levels found.");

            // Either grid list is enough. For example, a model with 0 grids and 2 user grids
            // passes.
            if (model.Grids.Count == 0 && model.UserGrids.Count == 0)
                return ErrorResponse(request.RequestId,
                    "Cannot build current project package: no grids found.");

            string json;
            // Serialization errors get their own message. Any other failure falls to the outer
            // catch as "Package build failed".
            try
            {
                json = RevitJsonExportService.SerializeExport(model);
            }
            catch (Exception serEx)
            {
                return ErrorResponse(request.RequestId,
                    $"Serialization failed: {serEx.Message}");
            }

            var counts = new BuilderBridgeCounts
            {
                Levels = model.Levels.Count,
                Grids = model.Grids.Count,
                UserGrids = model.UserGrids.Count,
                Columns = model.Elements.Columns.Count,
                Beams = model.Elements.Beams.Count,
                Walls = model.Walls.Count,
                RetainingWalls = model.RetainingWalls.Count,
                Slabs = model.Slabs.Count,
                Openings = model.Openings.Count,
                Foundations = model.Foundations.Count,
                Piles = model.Piles.Count,
            };

            // Warnings gathered from the export are returned only on success, and every error path
            // above drops them.
            return new BuilderBridgeResponse
            {
                RequestId = request.RequestId,
                Success = true,
                SchemaVersion = model.SchemaVersion,
                BuilderVersion = GetBuilderVersion(),
                ProjectName = model.Project.Name,
                ProjectId = projectId,
                ProjectPackageJson = json,
                Counts = counts,
                Warnings = warnings,
                Errors = new List<string>(),
            };
        }
        catch (Exception ex)
        {
            return ErrorResponse(request.RequestId,
                $"Package build failed: {ex.Message}");
        }
    }

    // ── Helpers ──────────────────────────────────────────────────

    private static BuilderBridgeResponse ErrorResponse(string requestId, string error) =>
        new()
        {
            RequestId = requestId ?? string.Empty,
            Success = false,
            Errors = new List<string> { error },
        };

    private static string GetBuilderVersion()
    {
        try
        {
            return Assembly.GetExecutingAssembly()
                .GetName().Version?.ToString() ?? "1.0.0.0";
        }
        catch
        {
            return "1.0.0.0";
        }
    }
}
