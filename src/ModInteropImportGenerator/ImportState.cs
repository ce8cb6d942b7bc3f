using System;

namespace ModInteropImportGenerator {
    /// <summary>
    /// Defines the state of a mod import
    /// </summary>
    public enum ImportState {
        /// <summary>
        /// The import is not initialized. Some method or property has been accessed, leading to the import being initialized or explicitly injected via InteropModule it is imported.
        /// </summary>
        NotImported,

        /// <summary>
        /// The import was successfully imported. Members that cannot be imported do not count as failing.
        /// </summary>
        Ok,

        /// <summary>
        /// <para>This state is currently unused. See the remarks for more information.</para>
        /// <para>The import failed because a dependency is missing. Members that cannot be imported do not count as failing.</para>
        /// </summary>
        [Obsolete($"This state is currently unused. See the remarks for more information. Use {nameof(FailedImport)} instead.")]
        DependencyNotPresent,

        /// <summary>
        /// The import failed because an unexpected exception occurred during the import process.
        /// </summary>
        FailedImport,

        /// <summary>
        /// The import was successful but was still considered to be a failure by <see cref="InteropModule.HandlePartialImport"/>.
        /// </summary>
        PartialImport,

        /// <summary>
        /// Terminal state indicating that an unexpected exception occurred while importing, causing the whole import to fail.
        /// </summary>
        UnknownFailure,
    }
}
