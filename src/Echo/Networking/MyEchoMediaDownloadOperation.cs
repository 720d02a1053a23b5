/*
 * Downloads media for MyEcho by registering only the model image step from MediaDownloadOperation,
 * so user images, interactable images and videos are not fetched here.
 */
using Echo.Shared;
using UnityEngine;

namespace Echo.Networking
{
    public class MyEchoMediaDownloadOperation : MediaDownloadOperation
    {
        public MyEchoMediaDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_KEY), DownloadModelImages);
        }
    }
}
