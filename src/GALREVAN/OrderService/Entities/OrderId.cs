using System;

namespace GALREVAN.OrderService.Entities
{
    /// <summary>
    /// The id of an order; a Guid converts to it.
    /// </summary>
    public readonly struct OrderId
    {
        public OrderId(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }

        public static implicit operator OrderId(Guid value) => new OrderId(value);

        public override string ToString() => Value.ToString();
    }
}
