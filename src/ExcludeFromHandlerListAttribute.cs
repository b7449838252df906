/*
 * Marker attribute with no members, usable only on classes; SplitImage carries it.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class ExcludeFromHandlerListAttribute : Attribute
{

}
