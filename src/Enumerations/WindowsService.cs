/*
 * Enumerates two Windows services; the Serializable attribute lets their values be serialized.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Enumerations;

[Serializable]
public enum WindowsService
{
    VelneNoFieldController,

    VelneNoFieldRecoveryAgent
}
