/*
 * Attribute whose constructor accepts a string and discards it, storing nothing.
 */
using System;

internal class McObfuscationAttribute : System.Attribute {
    public McObfuscationAttribute(string value) {
    }
}
