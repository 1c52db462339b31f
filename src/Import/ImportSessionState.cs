/*
 * Stages of one import session, from having no file, through preview and zone creation, to the
 * BIND import outcome.
 */
namespace CloudflareZoneImporter.Import
{
    internal enum ImportSessionState
    {
        NoFile,
        PreviewFailed,
        PreviewReady,
        CheckingZoneAvailability,
        ZoneAlreadyExists,
        CreatingZone,
        ZoneCreated,
        ZoneCreationUnknown,
        ImportingBind,
        ImportSucceeded,
        ImportFailed,
        ImportUnknown
    }
}
