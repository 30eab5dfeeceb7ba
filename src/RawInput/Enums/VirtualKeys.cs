namespace RawInput.Enums
{
    /// <summary>The keyboard's virtual-key codes the input controllers' bindings hold as modifiers.</summary>
    public enum VirtualKeys
    {
        SHIFT = 0x10,
        CONTROL = 0x11,
    }
}
