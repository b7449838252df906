/*
 * Marker attribute with no members, usable only on methods; SplitImage.Setup() carries it.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class SpriteSetUpdateCallbackAttribute : Attribute
{

}
