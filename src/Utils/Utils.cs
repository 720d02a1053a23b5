namespace Utils
{
    // AIActionBehaviour imports this namespace; nothing of it is used yet.
}
