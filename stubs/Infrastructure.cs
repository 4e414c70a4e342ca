// Stand-in for the modelling application's infrastructure interfaces
// (LANNOLOR.Amelia.Infrastructure.Interface), which can't be had.
using System.Diagnostics;

namespace LANNOLOR.Amelia.Infrastructure.Interface
{
    public interface ILogService
    {
        void AddToView(string msg, TraceEventType severity);
        void Write(string msg);
        void Write(string msg, string category);
    }

    // The provider only registers the undo/redo manager; nothing here undoes or redoes.
    public interface IAmlUndoRedoManager
    {
    }

    public class AmlUndoRedoManager : IAmlUndoRedoManager
    {
    }
}
