namespace BRIVETEC
{
    /// <summary>
    /// The possible outcomes of password authentication; a result can be passed to
    /// ShowPasswordInputDialog.
    /// </summary>
    enum PasswordAuthResult { OK, None, Short, Long, Wrong, Error, Cancel }
}
