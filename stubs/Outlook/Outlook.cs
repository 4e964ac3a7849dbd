// Stand-in for Microsoft Outlook (a host program reached through COM, which is not here): only the
// members that FenriLor calls. Display opens no window; it prints the attached files and their sizes.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlAttachmentType { olByValue = 1 }

    public class Application
    {
        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        private readonly Attachments attachments = new Attachments();

        public Attachments Attachments
        {
            get { return attachments; }
        }

        public void Display(object modal)
        {
            Console.WriteLine("Outlook: new message with " + string.Join(", ", attachments.Items.ConvertAll(a => a.DisplayName + " (" + a.Size + " bytes)")));
        }
    }

    public class Attachments
    {
        internal readonly List<Attachment> Items = new List<Attachment>();

        // By value: the file is read now, so it may be deleted once the message is open.
        public Attachment Add(object source, object type, object position, object displayName)
        {
            Attachment attachment = new Attachment((string)displayName, new FileInfo((string)source).Length);
            Items.Add(attachment);
            return attachment;
        }
    }

    public class Attachment
    {
        internal Attachment(string displayName, long size)
        {
            DisplayName = displayName;
            Size = size;
        }

        public string DisplayName { get; private set; }

        public long Size { get; private set; }
    }
}
