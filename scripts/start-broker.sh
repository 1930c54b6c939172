#!/usr/bin/env bash
# Starts Debian's ActiveMQ with STOMP on 127.0.0.1:61613 (non-persistent, no JMX), in the
# background, unless something already listens there. Installs the activemq package if missing.
# The broker's files and log go to $ACTIVEMQ_WORK_DIR (default /tmp/activemq-broker).
set -euo pipefail

HOST=127.0.0.1
PORT=61613
WORK_DIR="${ACTIVEMQ_WORK_DIR:-/tmp/activemq-broker}"
LOG="$WORK_DIR/broker.log"
JAR=/usr/share/activemq/bin/activemq.jar
WAIT_SECONDS=60

listening() {
    (exec 3<>"/dev/tcp/$HOST/$PORT") 2>/dev/null
}

if listening; then
    echo "ActiveMQ already listening on $HOST:$PORT"
    exit 0
fi

if [ ! -f "$JAR" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends activemq
fi

mkdir -p "$WORK_DIR/conf" "$WORK_DIR/data"
setsid nohup java -Xms64M -Xmx512M \
    -Dactivemq.home=/usr/share/activemq \
    -Dactivemq.base="$WORK_DIR" \
    -Dactivemq.conf="$WORK_DIR/conf" \
    -Dactivemq.data="$WORK_DIR/data" \
    -jar "$JAR" start "broker:(stomp://$HOST:$PORT)?persistent=false&useJmx=false" \
    >"$LOG" 2>&1 </dev/null &
PID=$!
echo "$PID" >"$WORK_DIR/broker.pid"

for _ in $(seq "$WAIT_SECONDS"); do
    if listening; then
        echo "ActiveMQ started on $HOST:$PORT (pid $PID, log $LOG)"
        exit 0
    fi
    if ! kill -0 "$PID" 2>/dev/null; then
        break
    fi
    sleep 1
done

echo "ActiveMQ did not start on $HOST:$PORT; log $LOG:" >&2
tail -n 50 "$LOG" >&2 || true
exit 1
