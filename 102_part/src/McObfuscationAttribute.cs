/*
 * Declares an attribute whose constructor accepts a reason string but stores nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute {
    public McObfuscationAttribute(string reason) {
    }
}
