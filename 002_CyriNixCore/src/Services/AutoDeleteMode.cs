/*
 * Lists auto-delete choices, from Never, the default value, through OnLaunch to fixed day counts.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyriNix.Core.Services;

public enum AutoDeleteMode
{
    Never,
    OnLaunch,
    AfterDay,
    After10Days,
    After30Days,
    After90Days
}
