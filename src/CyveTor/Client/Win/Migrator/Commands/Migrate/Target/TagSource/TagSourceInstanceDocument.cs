/*
 * Holds one tag source instance as stored in the target document database. The id, update time and
 * timestamp are readonly and can be set only through the eight-argument constructor.
 * TagSourceInstanceDatabase's Metadata callback calls that constructor with values supplied by the
 * store. A document built with the parameterless constructor keeps defaults for them: 0,
 * DateTime.MinValue and null. Settings is an ExpandoObject, so each tag source type can keep its
 * own settings shape there.
 */
using System;
using System.Dynamic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDocument
    {
        private readonly int tagSourceInstanceId;
        private string serviceProviderId;
        private string name;
        private string[] startingTags;
        private bool isApprovedTagSource;
        private ExpandoObject settings;
        private readonly DateTime updatedUtcTime;
        private readonly string timestamp;
        /// <summary>
        /// isVisible, isDeleted and iconHash are not constructor parameters, so a document rebuilt
        /// by the Metadata callback has them at false, false and null.
        /// </summary>
        private bool isVisible;
        private bool isDeleted;
        private string iconHash;

        public int TagSourceInstanceId =>
            tagSourceInstanceId;

        public string ServiceProviderId
        {
            get => serviceProviderId;
            set => serviceProviderId = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public string[] StartingTags
        {
            get => startingTags;
            set => startingTags = value;
        }

        public bool IsApprovedTagSource
        {
            get => isApprovedTagSource;
            set => isApprovedTagSource = value;
        }

        public ExpandoObject Settings
        {
            get => settings;
            set => settings = value;
        }

        public DateTime UpdatedUtcTime =>
            updatedUtcTime;

        public string Timestamp =>
            timestamp;

        public bool IsVisible
        {
            get => isVisible;
            set => isVisible = value;
        }

        public bool IsDeleted
        {
            get => isDeleted;
            set => isDeleted = value;
        }

        public string IconHash
        {
            get => iconHash;
            set => iconHash = value;
        }

        /// <summary>
        /// This constructor leaves every field at its default value.
        /// </summary>
        public TagSourceInstanceDocument()
        {
        }

        public TagSourceInstanceDocument(int tagSourceInstanceId, string serviceProviderId, string name, string[] startingTags, bool isApprovedTagSource, ExpandoObject settings, DateTime updatedUtcTime, string timestamp)
        {
            this.tagSourceInstanceId = tagSourceInstanceId;
            this.serviceProviderId = serviceProviderId;
            // The setters here only assign, so setting a field directly or through its property
            // has the same effect.
            Name = name;
            this.startingTags = startingTags;
            IsApprovedTagSource = isApprovedTagSource;
            Settings = settings;
            this.updatedUtcTime = updatedUtcTime;
            this.timestamp = timestamp;
        }
    }
}
