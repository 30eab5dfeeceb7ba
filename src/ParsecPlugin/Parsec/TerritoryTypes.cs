/*
 * Four territory node kinds, stored as bytes numbered zero through three.
 */
namespace ParsecPlugin.Parsec {
    internal enum TerritoryTypes : byte {
        Folder,
        Door,
        Detail,
        OtherComponent
    }
}
