/*
 * Lists clipboard content kinds; Image and FileDrop alias ImagePng and FileList.
 */
namespace CyriNix.Core.Clipboard;

public enum ClipboardKind { Unknown, Text, Html, ImagePng, FileList, File, Url, Image = ImagePng, FileDrop = FileList, }
