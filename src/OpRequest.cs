/*
 * Pairs an Operation with a RectTransform view; the constructor sets both fields.
 */
using UnityEngine;

public class OpRequest
{
   
    public Operation op;
    public RectTransform view;

    public OpRequest(Operation _op, RectTransform _view)
    {
        op = _op;
        view = _view;
    }
}
