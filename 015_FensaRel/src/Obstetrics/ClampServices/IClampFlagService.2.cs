namespace FensaRel.Obstetrics.ClampServices
{
}
