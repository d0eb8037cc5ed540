/*
 * Fetches document types, and the goals of one type, asynchronously, with events signalling when
 * either list is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrideDor.Goals;
using TelroRia.SDK.Model;

namespace BrideDor.PwaService;

public interface IDocumentTypeService
{
    event EventHandler DocumentTypesRefreshed;

    event EventHandler GoalsRefreshed;

    Task<List<DocumentTypeModel>> GetDocumentTypesAsync();

    Task<List<DocumentTypeGoal>> GetGoalsAsync(long documentTypeId);
}
