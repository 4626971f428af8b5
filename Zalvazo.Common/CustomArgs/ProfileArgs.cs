using System;
using Zalvazo.DeviceSeeds;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.CustomArgs
{
    /// <summary>
    /// An event with no payload.
    /// </summary>
    public class NoArgs : EventArgs
    {
    }

    public class SeedChangedArgs : EventArgs
    {
        public SeedChangedArgs(Seed seed)
        {
            Seed = seed;
        }

        public Seed Seed { get; private set; }
    }

    public class NewProfileDataArgs : EventArgs
    {
        public NewProfileDataArgs(SD.Profile profile, SD.Controller controller)
        {
            Profile = profile;
            Controller = controller;
        }

        public SD.Profile Profile { get; private set; }
        public SD.Controller Controller { get; private set; }
    }

    /// <summary>
    /// A profile node was edited; Data is the node.
    /// </summary>
    public class ControlDataChangeArgs : EventArgs
    {
        public ControlDataChangeArgs(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }
    }

    public class ShiftStateAddedArgs : EventArgs
    {
    }

    public class ShiftStateDeletedArgs : EventArgs
    {
    }

    public class ProfileRenamedEventArgs : EventArgs
    {
        public ProfileRenamedEventArgs(string oldFilename, string newFilename)
        {
            OldFilename = oldFilename;
            NewFilename = newFilename;
        }

        public string OldFilename { get; private set; }
        public string NewFilename { get; private set; }
    }

    public class DeleteProfileEventArgs : EventArgs
    {
        public DeleteProfileEventArgs(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; private set; }
    }
}
