/*
 * Equipped state that adds a Storage reference to the base.
 */
using Assets.Scripts.Core;

public class TemplateItemEquippedState : ItemBaseEquippedState
{
    public IStorable Storage;
}
