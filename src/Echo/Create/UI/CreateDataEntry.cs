using Echo.Scenario;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Echo.Create.UI
{
    /// <summary>
    /// Provides identification and title information that the <see cref="CreateDataEntryManager"/>
    /// can use for creation purposes.
    /// </summary>
    public abstract class CreateDataEntry
    {
        private static string _relationLinkLabel;

        /// <summary>
        /// Raised only when a non-empty title is replaced by a different one.
        /// </summary>
        public event Action<string> TitleChanged;

        /// <summary>
        /// Uniquely identifies a data entry. The identifier is either the save file path or a
        /// unique file name.
        /// </summary>
        public abstract string Identifier { get; }

        /// <summary>
        /// The name displayed by the entry button.
        /// </summary>
        public string title
        {
            get => _title;

            set
            {
                // The previous value is read first so the change check below compares old and new
                // titles.
                string previousTitle = _title;
                _title = value;

                // Don't call event if the previous title is not set. This is especially useful
                // when a data entry is being copied.
                if (!string.IsNullOrEmpty(previousTitle) && previousTitle != _title)
                {
                    TitleChanged?.Invoke(_title);
                }
            }
        }
        /// <summary>
        /// Falls back to the English text until the localized string has loaded, so titles read
        /// before initialization are never null.
        /// </summary>
        public static string RelationLinkLabel => _relationLinkLabel ?? "Relation Link";
        public Texture2D thumbnail;

        /// <summary>
        /// The entry title.
        /// </summary>
        private string _title;

        /// <summary>
        /// Runs once after the first scene loads; only the CREATE app type sets up the localized
        /// label.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeLocalizedStrings()
        {
            if (EchoApp.GetAppType() != EchoAppType.CREATE)
            {
                return;
            }

            SetInitialLabelValues();
            ListenForLocaleChange();
        }

        private static void SetInitialLabelValues()
        {
            AsyncOperationHandle initOp = LocalizationSettings.InitializationOperation;

            // If localization is already initialized, the Completed callback is skipped and the
            // label is set right away.
            if (initOp.IsDone)
            {
                SetLocalizedSpiderLabel();
            }
            else
            {
                LocalizationSettings.InitializationOperation.Completed += op =>
                {
                    if (op.Status == AsyncOperationStatus.Succeeded)
                    {
                        SetLocalizedSpiderLabel();
                    }
                    else
                    {
                        Debug.LogError($"Failed to initialize localization: {op.OperationException}");
                    }
                };
            }
        }

        private static void ListenForLocaleChange()
        {
            // Re-requests the label on every locale change; entries already built keep the title
            // they were given.
            LocalizationSettings.SelectedLocaleChanged += _ => SetLocalizedSpiderLabel();
        }

        private static void SetLocalizedSpiderLabel()
        {
            Debug.Log("Initializing localized relation link label...");
            var relationLinkLabelRequest = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
                "EchoCreate",
                "create_relation_link"
            );

            // The label is assigned asynchronously, so entries created before this completes use
            // the fallback text.
            relationLinkLabelRequest.Completed += handle =>
            {
                if (handle.Status == AsyncOperationStatus.Succeeded)
                {
                    _relationLinkLabel = handle.Result;
                }
                else
                {
                    Debug.LogError($"Failed to load localized string: {handle.OperationException}");
                }
            };
        }
    }
}
