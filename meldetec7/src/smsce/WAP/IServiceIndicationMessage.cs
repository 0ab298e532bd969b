/*
 * Describes a WAP Service Indication as its message parts plus the HREF, title and SIID it was
 * built from.
 */
namespace smsce.WAP
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("9C58B546-389C-4db8-9295-4F93A7669A3B")]
    public interface IServiceIndicationMessage
    {
        MessagePart[] Parts { get; }
        string HREF { get; }
        string Title { get; }
        string SIID { get; }
    }
}
