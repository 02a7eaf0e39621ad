namespace CyriNix.Core.Clipboard;

public enum ClipboardKind { Unknown, Text, Html, ImagePng, FileList, File, }
public enum ClipListFilter { All, Text, Links, Images, Files, Pinned, }
